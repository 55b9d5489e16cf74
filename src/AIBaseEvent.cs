/// <summary>
/// Pairs an AI actor with its state, as handed to listeners such as OnVisible.
/// </summary>
public class AIBaseEvent
{
    public AIBase actor;
    public AIBase.GenericStateAI state;

    public AIBaseEvent(AIBase actor, AIBase.GenericStateAI State)
    {
        this.actor = actor;
        state = State;
    }
}
