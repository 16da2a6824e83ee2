/*
 * Revit session utilities: window focus, transaction wrapping, setup of the modeless external
 * event, InfoCenter balloon messages and a failure preprocessor. OnFailuresProcessing passes the
 * failures to FailureProcess, which checks IgnoreDialogFailureMessage first, then
 * DismissDialogFailureMessage, then severity. RevitVersion, set in Setup_ExternalEventHandler,
 * forms the window title used when a dialog is dismissed.
 */
using Autodesk.Internal.InfoCenter;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Daldevik.Rvt.APIUtility;
using Daldevik.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace RvtApiEx
{
    public static partial class RvtApi
    {
        public static class RvtSys
        {
            /// <summary>
            /// Remembers the foreground window, raises Revit's main window, then gives focus back
            /// to the remembered window.
            /// </summary>
            public static void RefreshWindow()
            {
                var foregroundWindow = WindowsEx.GetForegroundWindow();
                WindowsEx.BringWindowToFront(ComponentManager.ApplicationWindow);
                WindowsEx.SetForegroundWindow(foregroundWindow);
            }
            /// <summary>
            /// When the document is already modifiable or read-only, the action runs directly with
            /// a null transaction, so every action must accept null. Otherwise a named transaction
            /// wraps the call, and Commit is guarded by HasStarted so the action may end the
            /// transaction itself. The action's own return value is passed back.
            /// </summary>
            public static bool RunInTransaction(string name, Func<Transaction, bool> action)
            {
                bool doneCmd = false;
                if (RvtApi.Doc.IsModifiable | RvtApi.Doc.IsReadOnly)
                {
                    doneCmd = action(null);
                }
                else
                {
                    using (var transaction = new Transaction(RvtApi.Doc, name))
                    {
                        transaction.Start();
                        doneCmd = action(transaction);
                        if (transaction.HasStarted())
                            transaction.Commit();
                    }
                }
                return doneCmd;
            }
            public static Daldevik.Rvt.APIUtility.RvtModlessCommand RvtCommand { get; set; }

            public static void Setup_ExternalEventHandler()
            {
                // int.Parse throws on non-numeric text, and an empty string leaves RevitVersion
                // unchanged.
                var rvtVer = RvtApi.UcApp.ControlledApplication.VersionNumber;
                if (!string.IsNullOrEmpty(rvtVer))
                {
                    RvtApi.RevitVersion = int.Parse(rvtVer);
                }
                // The previous command is disposed before it is replaced; ExternalEvent.Create
                // requires the new command to implement IExternalEventHandler.
                RvtCommand?.Dispose();
                RvtCommand = new Daldevik.Rvt.APIUtility.RvtModlessCommand();
                RvtCommand.ExternalEvent = ExternalEvent.Create(RvtCommand);
            }

            public static void ShowBalloonTip(string msg)
            {
                var resultItem = new ResultItem();
                resultItem.Title = msg;
                // These palette settings are global and stay in effect for later balloons.
                ComponentManager.InfoCenterPaletteManager.Configuration.BalloonDisplayPeriod = 1;// visible time for tooltip
                ComponentManager.InfoCenterPaletteManager.Configuration.BalloonTransparency = 80;// opacity;
                ComponentManager.InfoCenterPaletteManager.ShowBalloon(resultItem);
            }



            public static void OnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
            {
                FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
                e.SetProcessingResult(new FailureProcess().PreprocessFailures(failuresAccessor));
            }

            /// <summary>
            /// For these failures, Escape is sent to the window titled "Autodesk Revit " plus
            /// RevitVersion, and processing returns Continue.
            /// </summary>
            public static List<FailureDefinitionId> DismissDialogFailureMessage = new List<FailureDefinitionId>()
                                                                                    {
                                                                                BuiltInFailures.EditingFailures.BorrowElementsAtRisk,
                                                                                BuiltInFailures.SlabShapeFailures.SlabShapeEditFailed,
                                                                                BuiltInFailures.SketchFailures.VarSketchInElementFailure,
                                                                                BuiltInFailures.SheetFailures.SheetNumberDuplicated,
                                                                                BuiltInFailures.GeneralFailures.NameNotUnique,
                                                                                BuiltInFailures.CopyPasteFailures.CannotCopyDuplicates,
                                                                                BuiltInFailures.CopyPasteFailures.ElementRenamedOnPaste
                                                                                    };

            /// <summary>
            /// Empty here; callers may add entries, and a listed failure then returns its mapped
            /// result ahead of every other check.
            /// </summary>
            public static Dictionary<FailureDefinitionId, FailureProcessingResult> IgnoreDialogFailureMessage = new Dictionary<FailureDefinitionId, FailureProcessingResult>
            {
            };
            public class FailureProcess : IFailuresPreprocessor
            {
                /// <summary>
                /// Every path through the loop body returns, so only the first failure message is
                /// examined, and an empty list yields Continue. A warning is deleted and the commit
                /// proceeds. Any other failure goes to ResolveFailure, and if any of that throws,
                /// the result is ProceedWithRollBack.
                /// </summary>
                public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
                {
                    foreach (FailureMessageAccessor fma in failuresAccessor.GetFailureMessages())
                    {
                        List<FailureMessageAccessor> messageQueue = new List<FailureMessageAccessor>();
                        FailureDefinitionId fId = fma.GetFailureDefinitionId();
                        if (IgnoreDialogFailureMessage.ContainsKey(fId))
                        {
                            return IgnoreDialogFailureMessage[fId];
                        }
                        try
                        {
                            // Any exception from reading the description or from KillDialog is
                            // swallowed, and the message falls through to the severity check.
                            string fDescription = fma.GetDescriptionText();

                            if (DismissDialogFailureMessage.Contains(fId))
                            {
                                WindowsEx.KillDialog(("{ESC}"), "Autodesk Revit " + RevitVersion);
                                return FailureProcessingResult.Continue;
                            }
                        }
                        catch (Exception ex) { }
                        try
                        {
                            if (fma.GetSeverity() == FailureSeverity.Warning)
                            {
                                failuresAccessor.DeleteWarning(fma);
                                return FailureProcessingResult.ProceedWithCommit;
                            }
                            failuresAccessor.ResolveFailure(fma);
                            return FailureProcessingResult.ProceedWithCommit;
                        }
                        catch
                        {
                            try
                            {
                                return FailureProcessingResult.ProceedWithRollBack;
                            }
                            catch (Exception ex)
                            {
                                failuresAccessor.GetDocument().Close(false);
                            }
                        }
                        return FailureProcessingResult.Continue;
                    }
                    return FailureProcessingResult.Continue;
                }
            }


        }

    }


}
