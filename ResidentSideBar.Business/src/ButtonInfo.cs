/*
 * Serializable description of a button: its type, its current state, and one resource string per
 * state, keyed by the state it applies to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class ButtonInfo
    {
        [DataMember(Name = "buttonType")]
        public ButtonType ButtonType { get; set; }

        [DataMember(Name = "state")]
        public ButtonState State { get; set; }

        [DataMember(Name = "resources")]
        public Dictionary<ButtonState, string> Resources { get; set; }
    }
}
