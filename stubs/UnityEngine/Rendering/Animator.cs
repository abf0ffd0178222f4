// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimatorControllerParameter (Unity animation): keeps the parameter values set; plays nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Bool = 4 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>Stand-in controller: the host lists the parameters the real controller declares.</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] readonly HashSet<string> _triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The controller's parameters; none without a controller.</summary>
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0];

        public void SetBool(string name, bool value) => _bools[name] = value;
        public void SetTrigger(string name) => _triggers.Add(name);
    }
}
