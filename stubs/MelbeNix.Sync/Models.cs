// Stand-in for the MelbeNix.Sync models (MelbeNix.Sync.Models), as IssueSummaryViewModel reads and fills them; also compiled into the Sync app stand-in.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelbeNix.Sync.Models
{
    /// <summary>
    /// The Sync app's answer to one request.
    /// </summary>
    public class ResponseModel
    {
        public bool Valid { get; set; }
        public string Message { get; set; }
        public IEnumerable<MarkupModel> Markups { get; set; } = new List<MarkupModel>();
    }

    /// <summary>
    /// A markup of the PDF the Sync app holds. Name is the annotation's /NM; StatusLevel and
    /// GroupKey are the /State and /StateModel of its latest review state.
    /// </summary>
    public class MarkupModel
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Contents { get; set; }
        public string StatusLevel { get; set; }
        public string GroupKey { get; set; }
        public DateTime StatusDate { get; set; }
        /// <summary>Page units per inch of the markup's page (PDF user space: 72).</summary>
        public double PageResolusion { get; set; }
    }

    /// <summary>
    /// The body of /markup/setstatus.
    /// </summary>
    public class StatusArgumentModel
    {
        public List<MarkupUpdateModel> MarkupUpdate { get; set; } = new List<MarkupUpdateModel>();

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// A status change for one markup.
    /// </summary>
    public class MarkupUpdateModel
    {
        public string MarkupName { get; set; }
        public string Assignee { get; set; }
        public string Status { get; set; }
        public string GroupKey { get; set; }
    }
}
