// Stand-in for UnityEngine.EventSystems.BaseInputModule (Unity UI package): base of the UI input module, tied to the EventSystem on its GameObject.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
    }
}
