/*
 * Integer x and y coordinates serialized under lowercase keys.
 */
using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class Point
    {
        [DataMember(Name = "x")]
        public int X { get; set; }

        [DataMember(Name = "y")]
        public int Y { get; set; }
    }
}
