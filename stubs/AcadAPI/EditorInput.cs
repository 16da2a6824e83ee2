// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.EditorInput): the command line (messages go to the
// console), the current view, and point prompts answered from a queue of picks.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, None, Error }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }
        public string Message { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public Point3d Value { get; }
    }

    public class Editor
    {
        readonly Document _document;
        readonly Queue<Point3d?> _picks = new Queue<Point3d?>();
        ViewTableRecord _view = new ViewTableRecord();

        internal Editor(Document document) { _document = document; }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>Leaves a floating viewport for the paper space of the current layout (CVPORT 1); nothing to do in Model.</summary>
        public void SwitchToPaperSpace()
        {
            var db = _document.Database;
            if (!db.Current.ModelType)
                db.Cvport = 1;
        }

        public ViewTableRecord GetCurrentView() => _view.Copy();
        public void SetCurrentView(ViewTableRecord value) { _view = value.Copy(); }

        /// <summary>Shows the prompt and takes the next queued pick; an empty queue or a queued cancel answers Cancel.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            WriteMessage(options.Message);
            var pick = _picks.Count == 0 ? null : _picks.Dequeue();
            return pick.HasValue
                ? new PromptPointResult(PromptStatus.OK, pick.Value)
                : new PromptPointResult(PromptStatus.Cancel, default(Point3d));
        }

        /// <summary>Queues the point the user picks at a later point prompt.</summary>
        public void QueuePoint(Point3d point) { _picks.Enqueue(point); }

        /// <summary>Queues an Esc for a later point prompt.</summary>
        public void QueueCancel() { _picks.Enqueue(null); }
    }
}
