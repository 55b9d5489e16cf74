#if UNITY_EDITOR
using System.Linq;
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using MiniJSON;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class LocalizationDrone : MonoBehaviour
{
	private static List<TranslationModel> _translations;
	private static bool _isInitialized = false;

	public static string resource = "Localization";
	public string phrase_id;
	public Text textField;

	public string selectedLanguageLabel
	{
		get { return	Application.systemLanguage != SystemLanguage.Unknown 
						? Application.systemLanguage.ToString() 
						: string.Empty; }
	}


	void OnEnable()
	{
        if ( (_translations == null) || (_isInitialized == false) )
		{
			_translations = _ReadCache();
			_isInitialized = true;
		}

        LookUp();
    }


    void Update(){
    }



    public void LookUp()
    {
        this.textField = this.GetComponent<Text>();

        if (string.IsNullOrEmpty(this.phrase_id) == false)
		{
			TranslationModel translation = _translations.Find(x => x.phrase.label.ToLower() == this.phrase_id.ToLower());
			if (translation != null)
			{
				this.textField.text = translation.message;
			}
		}
	}

	public List<TranslationModel> _ReadCache()
	{
        try{

			string path  = resource + "/" + selectedLanguageLabel;
			TextAsset bindata = Resources.Load(path) as TextAsset;
			List<TranslationModel> values = new List<TranslationModel>();
			if (bindata == null)
			{
				throw new Exception(string.Format("Could not read localized translations from {0}", path));
			}
			else
			{
				List<object> results = Json.Deserialize(bindata.text) as List<object>;
				foreach (object result in results)
				{
					var values_result = result as List<object>;
					TranslationModel item = new TranslationModel();
					item.phrase.label = values_result[0] as string;
					item.message = values_result[1] as string;
					values.Add(item);
                }
            }
            return values;


		} 
		catch (Exception ex)
		{
            Debug.LogError(ex.Message);
		}
		return new List<TranslationModel>();
    }

}
