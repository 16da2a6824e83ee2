/*
 * Describes issue statuses: StatusModel carries a name within a group, a level, a colour and a
 * timestamp, plus bindable FilterChecked and IsSelected flags, and compares equal on Level and
 * Group alone. Clone copies through a JSON round trip and restamps the time, while UpgradeFromEnum
 * builds a model from the older StatusEnum. StatusGroup pairs a group name with an id, and
 * FlProject opts its project time and path into JSON serialization.
 */
using System;

namespace Daldevik.Core.Mvvm.Models
{
    //Status Change Dialog Objects
    public class StatusModel : Daldevik.Utility.Mvvm.Abstracts.BindingBase
    {
        /// <summary>
        /// Group key of standard statuses; ToString shows only Name for these.
        /// </summary>
        internal static readonly string StandardTypeId = "Review";
        internal static readonly string BlueBeamStandardTypeId = "MigrationStatus";
        [Newtonsoft.Json.JsonIgnore]
        public Core.Mvvm.ModelViews.StatusModelView ParentGroup { get; set; }
        public string Name { get; set; }

        public string Group { get; set; }
        public string Level { get; set; }

        public string Color { get; set; }
        public string GroupKey { get; set; }
        public DateTime StateDate { get; set; }

        public bool FilterChecked { get => GetValue<bool>(); set => SetValue(value); }

        public bool IsSelected { get => GetValue<bool>(); set => SetValue(value); }


        /// <summary>
        /// For a non-standard status, Group "Design" with Name "Approved" gives "Design -
        /// Approved".
        /// </summary>
        public override string ToString()
        {
            if (this.GroupKey == StandardTypeId)
                return this.Name;

            return this.Group + " - " + this.Name;
        }

        public StatusModel()
        {
            this.GroupKey = this.Group = StandardTypeId;
            this.Level = this.Name = StatusEnum.Open.ToString();
            this.Color = "#F79E02";
        }

        /// <summary>
        /// The copy drops ParentGroup because it is JSON-ignored, and StateDate is reset to the
        /// current time.
        /// </summary>
        public StatusModel Clone()
        {
            var js = Daldevik.Utility.Extensions.JsonEx.JSerialize(this);
            var res = Daldevik.Utility.Extensions.JsonEx.JDeserialize<StatusModel>(js);
            res.StateDate = DateTime.Now;
            return res;
        }

        /// <summary>
        /// Name keeps the original enum text, but Open, Unmarked and Marked all get Level Open, so
        /// Marked becomes Name "Marked", Level "Open"; unlisted values keep the constructor's
        /// colour and the standard group.
        /// </summary>
        public static StatusModel UpgradeFromEnum(StatusEnum oldStatus)
        {
            var sm = new StatusModel();
            sm.Name = oldStatus.ToString();
            switch (oldStatus)
            {
                case StatusEnum.Open:
                case StatusEnum.Unmarked:
                case StatusEnum.Marked:
                    sm.Color = "#F79E02";
                    oldStatus = StatusEnum.Open;
                    break;
                case StatusEnum.Accepted:
                    sm.Color = "#FF006400";
                    break;
                case StatusEnum.Rejected:
                case StatusEnum.Cancelled:
                    sm.Color = "#FFFF0000";
                    break;
                case StatusEnum.Completed:
                    sm.Color = "#0074E1";
                    break;
                case StatusEnum.Other:
                    sm.Color = "#FF707070";
                    break;
                default:
                    break;
            }
            sm.Level = oldStatus.ToString();
            return sm;
        }

        /// <summary>
        /// Name and Color are ignored, so an upgraded Marked status equals a default Open model;
        /// non-StatusModel objects fall back to base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var b = obj as StatusModel;
            if (b != null)
            {
                return this.Level == b.Level && this.Group == b.Group;
            }
            return base.Equals(obj);
        }
    }

    public class StatusGroup
    {
        public string Group { get; set; }

        public string ID { get; set; }
    }

    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class FlProject : Daldevik.Database.Abstracts.AbsCore
    {
        [Newtonsoft.Json.JsonProperty()]
        public DateTime ProjectTime { get; set; }
        [Newtonsoft.Json.JsonProperty()]
        public string ProjectPath { get; set; }
    }
}
