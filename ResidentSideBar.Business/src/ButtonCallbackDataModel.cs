/*
 * Carries the details of one sidebar button click: the button's id, its location, the top-left and
 * bottom-right points, and the trigger action.
 */
using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// DataContract serialization reads and writes each member under the snake_case name in its
    /// DataMember attribute, such as button_id and top_left, not under the property name.
    /// </summary>
    [DataContract]
    public class ButtonCallbackDataModel
    {
        /// <summary>
        /// 所属按钮的对象。
        /// </summary>
        [DataMember(Name = "button_id")]
        public string ButtonId { get; set; }

        /// <summary>
        /// 所属按钮的位置信息。
        /// </summary>
        [DataMember(Name = "location")]
        public Location Location { get; set; }

        /// <summary>
        /// 鼠标点击点所属的左上角坐标。
        /// </summary>
        [DataMember(Name = "top_left")]
        public Point TopLeft { get; set; }

        /// <summary>
        /// 鼠标点击点所属的右下角坐标。
        /// </summary>
        [DataMember(Name = "bottom_right")]
        public Point BottomRight { get; set; }

        /// <summary>
        /// 按钮触发类型。
        /// </summary>
        [DataMember(Name = "action")]
        public Action ActionType { get; set; }
    }
}
