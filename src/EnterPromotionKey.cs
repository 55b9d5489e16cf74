/*
 * Lets the player type a promotion key on the touch keyboard. OnClick opens the keyboard, and
 * Update polls it until it is done or cancelled. A confirmed key of exactly 23 characters opens an
 * external redemption page; any other key goes to PromotionManager, and a NotFound or AlreadyUsed
 * reply opens the failure panel.
 */
using UnityEngine;

public class EnterPromotionKey : MonoBehaviour {

    static public EnterPromotionKey active;

    TouchScreenKeyboard keyboard;

    void Awake() {
        active = this;
    }

    public void OnClick() {
        keyboard = TouchScreenKeyboard.Open(string.Empty);
    }
    void Update() {
        if (keyboard == null) return;
        if (keyboard.done || keyboard.wasCanceled) {
            if (keyboard.done && !keyboard.wasCanceled) SendCode(keyboard.text);

            // Clearing the reference stops polling, so a finished keyboard is handled only once.
            keyboard = null;
        }
    }

    void SendCode(string key) {
        if (key.Length == 23) {
            Application.OpenURL("https://play.google.com/redeem?code=" + key);
            return;
        }

        PromotionManager.PromotionResponce PR = PromotionManager.UsePromotion(key);
        if (PR == PromotionManager.PromotionResponce.NotFound || PR == PromotionManager.PromotionResponce.AlreadyUsed) {
            CanvasController.self.OpenPanel(CanvasController.ScreenType.PromoCodeFail);
        }
    }
}
