/*
 * WPF helpers that merge a shared theme dictionary into elements, set window ownership, walk the
 * visual tree up and down, pump the dispatcher, center an item in a scrolling items control, and
 * resolve assemblies from a list of folders. The theme dictionary is loaded once from a pack URI
 * built from the assembly's name and version and reused for every element. ResolveAssembly
 * searches ExecutionDirectoryPaths, adding the assembly's own folder to it first.
 * ScrollToCenterOfView falls back on a retry at Loaded priority when the item's container does not
 * exist yet.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Linq;

namespace Daldevik.Utility
{
    static class WpfUtil
    {
        /// <summary>
        /// Share changing colors accros application
        /// </summary>
        public static readonly object lockObject = new object();
        /// <summary>
        /// Cached after the first successful load and shared by all elements; if building it
        /// throws, it stays null and the next call tries again.
        /// </summary>
        static ResourceDictionary generic = null;
        public static string DefaultResourcePath { get; set; } = "themes/ResourceDics/Generic.xaml";
        public static void LoadResources(this FrameworkElement win)
        {
            try
            {
                if (generic == null)
                {
                    string packUri = string.Format(@"pack://application:,,,/{0};v{1};component/{2}",
                                              FileUtility.GetAssemblyName(),
                                              FileUtility.GetAssemblyVersion(),
                                              DefaultResourcePath.ToLower());

                    generic = new ResourceDictionary() { Source = new Uri(packUri, UriKind.RelativeOrAbsolute) };
                }

                // Errors, including a missing resource, are logged and swallowed, leaving the
                // element without the theme.
                win.Resources.MergedDictionaries.Add(generic);
            }
            catch (Exception exp)
            {
                Log.LogException(exp);
            }
        }

        public static void SetWPFOwnerWindowFor(this IntPtr ownerHandel, object wobj)
        {
            // wobj must be a Window or the cast throws; setting Owner keeps the WPF window above
            // the native owner window.
            var wiHelper = new System.Windows.Interop.WindowInteropHelper((Window)wobj); 
            wiHelper.Owner = ownerHandel;
        }

        public static void UpdateResource(System.Reflection.Assembly assem)
        {
            // Reflection on non-public framework members: the field is set only if found, while
            // the property lookup below has no null check and throws if the property is absent.
            typeof(System.Windows.Application).GetField("_resourceAssembly", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?
                .SetValue(null, assem);

            typeof(BaseUriHelper).GetProperty("ResourceAssembly",
                              BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null,assem, null);
        }

        /// <summary>
        /// Finding parent according to parent name check
        /// If parent name is not defined, then return the first parent base ont object type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <param name="parentname"></param>
        /// <returns></returns>
        public static T FindParent<T>(this DependencyObject child, string parentname = "") where T : DependencyObject
        {
            T foundMatch = default; // start null
            DependencyObject parentObject = child;

            // The test runs before each step, so a Window passed as child returns default at once,
            // while a Window ancestor is still examined before the loop ends.
            while (!(parentObject is System.Windows.Window)) //means we reach top of control
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
                // Reaching a root with no parent means no match.
                if (parentObject == null) return default; //could not find any control with expected Identifier!
                
                if (parentObject is FrameworkElement)
                {
                    if (!string.IsNullOrEmpty(parentname))
                    {
                        // With a name, the first FrameworkElement carrying it ends the search even
                        // if it is not a T, and then the result is null.
                        if (((FrameworkElement)parentObject).Name == parentname)
                        {
                            foundMatch = parentObject as T;
                            break;
                        }
                    }
                    else
                    {
                        // Without a name, the nearest FrameworkElement ancestor that is a T wins;
                        // ancestors that are not FrameworkElements are never matched.
                        if (parentObject as T is FrameworkElement)
                            return parentObject as T;
                    }
                }
            }

            return foundMatch;
        }

        /// <summary>
        /// Find Childen 
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Depth-first: each child is tested, then its whole subtree searched before the
                // next sibling, and the first match in that order is returned.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Returns children based on the type and the parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // Null input gives null, not an empty sequence.
            if (depObj == null) return null;

            var testlist = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // A matching child is added without searching inside it, so matches nested within
                // a match are not returned.
                if (child as T != null)
                    testlist.Add((T)child);
                else
                {
                    var backList = GetChildrenOfType<T>(child);
                    if (backList != null)
                    {
                        testlist.AddRange(backList);
                    }
                }
            }

            return testlist;
        }
        /// <summary>
        /// Flushing all messages from the windows queue with given priority
        /// </summary>
        /// <param name="uc">UIElement as a static class used to avoid using Inbuild APIs</param>
        public static void DoEvents(FrameworkElement uc, string reason = "unmentioned")
        {
            // Invisible elements skip pumping altogether.
            if (!uc.IsVisible) return;

            // A frame may not be pushed once dispatcher shutdown has begun, so the method returns.
            if (Dispatcher.CurrentDispatcher.HasShutdownStarted)
                return;
            DispatcherFrame frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, so the nested frame runs every pending
            // operation of higher priority, such as input, layout and render, and then stops; it
            // uses the calling thread's dispatcher, not the element's.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            try
            {
                // Blocks until ExitFrame clears Continue; exceptions thrown while pumping are
                // swallowed.
                Dispatcher.PushFrame(frame);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatch a continue event sending to the complete queue if the freame is idle
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            // Clearing Continue above is what makes PushFrame return; the null result only
            // satisfies the DispatcherOperationCallback signature.
            return null;
        }

        /// <summary>
        /// Get the window handle for any given Wpf window
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static IntPtr GetWindowHandle(this System.Windows.Window window)
        {
            System.Windows.Interop.WindowInteropHelper helper =
                new System.Windows.Interop.WindowInteropHelper(window);
            // Zero until the window's native handle exists, such as before the window is first
            // shown.
            return helper.Handle;
        }

        public static void ScrollToCenterOfView(this System.Windows.Controls.ItemsControl itemsControl, object item)
        {
            // Null items are ignored.
            if (item == null) return;

            // Scroll immediately if possible
            if (!itemsControl.TryScrollToCenterOfView(item))
            {
                // Otherwise wait until everything is loaded, then scroll
                if (itemsControl is System.Windows.Controls.ListBox) ((System.Windows.Controls.ListBox)itemsControl).ScrollIntoView(item);
                // For a ListBox, ScrollIntoView first makes it generate the container; the retry
                // at Loaded priority runs after layout, when the container can exist, and a second
                // failure passes silently.
                itemsControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                                    new Action(() => itemsControl.TryScrollToCenterOfView(item)));
            }
        }

        /// <summary>
        /// Scroll ListBox to Center when MouseOver item program cannot scroll to center this function help Scroll to center item.
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        static bool TryScrollToCenterOfView(this System.Windows.Controls.ItemsControl itemsControl, object item)
        {
            // Find the container
            var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.UIElement;
            // An item with no generated container yet, as with virtualization, returns false so
            // the caller can retry.
            if (container == null) return false;

            // Find the ScrollContentPresenter
            System.Windows.Controls.ScrollContentPresenter presenter = null;
            // Climbs from the container up to, but not past, the items control to find the
            // presenter inside its ScrollViewer.
            for (System.Windows.Media.Visual vis = container; vis != null && vis != itemsControl; vis = System.Windows.Media.VisualTreeHelper.GetParent(vis) as System.Windows.Media.Visual)
                if ((presenter = vis as System.Windows.Controls.ScrollContentPresenter) != null)
                    break;
            // No presenter means the control does not scroll here, so nothing is changed.
            if (presenter == null) return false;

            // Find the IScrollInfo
            var scrollInfo =
                !presenter.CanContentScroll ? presenter :
                presenter.Content as System.Windows.Controls.Primitives.IScrollInfo ??
                FirstVisualChild(presenter.Content as System.Windows.Controls.ItemsPresenter) as System.Windows.Controls.Primitives.IScrollInfo ??
                presenter;

            // Compute the center point of the container relative to the scrollInfo
            Size size = container.RenderSize;
            // scrollInfo above is the presenter itself when content scrolling is off, measuring in
            // pixels; otherwise it is the content or the items panel under the ItemsPresenter; the
            // container's midpoint is then mapped into its coordinates.
            Point center = container.TransformToAncestor((System.Windows.Media.Visual)scrollInfo).Transform(new Point(size.Width / 2, size.Height / 2));
            // Adding the current offsets turns the visible position into a position within the
            // whole extent.
            center.Y += scrollInfo.VerticalOffset;
            center.X += scrollInfo.HorizontalOffset;

            // Adjust for logical scrolling
            if (scrollInfo is System.Windows.Controls.StackPanel || scrollInfo is System.Windows.Controls.VirtualizingStackPanel)
            {
                // Stack panels scroll logically, one unit per item, so the center becomes index +
                // 0.5 along the stacking axis; item 10 gives 10.5.
                double logicalCenter =
                    itemsControl.ItemContainerGenerator.IndexFromContainer(container) + 0.5;
                var orientation =
                    scrollInfo is System.Windows.Controls.StackPanel ? ((System.Windows.Controls.StackPanel)scrollInfo).Orientation :
                    ((System.Windows.Controls.VirtualizingStackPanel)scrollInfo).Orientation;
                if (orientation == System.Windows.Controls.Orientation.Horizontal)
                    center.X = logicalCenter;
                else
                    center.Y = logicalCenter;
            }

            // Scroll the center of the container to the center of the viewport
            if (scrollInfo.CanVerticallyScroll) scrollInfo.SetVerticalOffset(CenteringOffset(center.Y, scrollInfo.ViewportHeight, scrollInfo.ExtentHeight));
            if (scrollInfo.CanHorizontallyScroll) scrollInfo.SetHorizontalOffset(CenteringOffset(center.X, scrollInfo.ViewportWidth, scrollInfo.ExtentWidth));
            return true;
        }

        static double CenteringOffset(double center, double viewport, double extent)
        {
            // Puts the center in the middle of the viewport and clamps to 0..extent-viewport:
            // center 10.5, viewport 6, extent 20 gives 7.5, while center 19.5 gives 16.5 and is
            // cut to 14.
            return Math.Min(extent - viewport, Math.Max(0, center - viewport / 2));
        }

        static DependencyObject FirstVisualChild(Visual visual)
        {
            if (visual == null) return null;
            if (VisualTreeHelper.GetChildrenCount(visual) == 0) return null;
            // Returns the first visual child, which for an ItemsPresenter is its items panel, or
            // null when there are no children.
            return VisualTreeHelper.GetChild(visual, 0);
        }

        /// <summary>
        /// AssemblyResolve handler: searches each folder, with subfolders, for "Name.dll"; the first
        /// folder holding it wins.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            string assemblyFoloder = FileUtility.GetAssemblyDirectoryPath();
            // The assembly's own folder is always searched, added on first use; duplicates are
            // then removed.
            if (!ExecutionDirectoryPaths.Contains(assemblyFoloder))
            {
                ExecutionDirectoryPaths.Add(assemblyFoloder);
            }
            ExecutionDirectoryPaths= ExecutionDirectoryPaths.Distinct().ToList();
            foreach (string path in ExecutionDirectoryPaths.Distinct())
            {
                // Null entries, which callers can put in the public list, are skipped.
                if (path == null)
                {
                    continue;
                }

                string[] separatedValues = args.Name.Split(new char[] { ',' });
                string assemblyName = separatedValues[0];

                //assemblyFileName is case-sensitive!!!
                if (separatedValues.Length >= 2)
                {
                    separatedValues.Last().Substring(separatedValues.Last().IndexOf('=') + 1);
                    
                }
                var assemblyFileName = assemblyName + ".dll";
                List<string> resultPath = new List<string>();
                // get all dll files in the execution folders.
                var sources = System.IO.Directory.GetFiles(path, "*.dll", System.IO.SearchOption.AllDirectories)
                      .Where(o => Path.GetFileName(o) == assemblyFileName);
                // Searches the folder and all its subfolders, comparing file names
                // case-sensitively, so "lib.dll" does not satisfy a request for "Lib"; a listed
                // folder that does not exist makes GetFiles throw out of the handler.
                resultPath.AddRange(sources);

                foreach (var filePath in resultPath)
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        try
                        {
                            // LoadFile loads exactly the file at this path.
                            assembly = Assembly.LoadFile(filePath);
                            return assembly;
                        }
                        catch (Exception er)
                        {
                            Log.LogException(er, Severity.Warning, $"Couldn't load assembly");
                            // A load failure is logged and the rest of this folder is skipped; the
                            // search moves on to the next folder.
                            break;
                        }
                    }
                }

            }
            // Null tells the runtime the assembly was not found here.
            return assembly;
        }

        public static Assembly ResolveResources(object sender, ResolveEventArgs args)
        {
            // Always declines, leaving resolution to other handlers or to failure.
            return null;
        }

        /// <summary>
        /// Folders searched by ResolveAssembly; callers add to this public list before a resolve
        /// happens.
        /// </summary>
        public static List<string> ExecutionDirectoryPaths = new List<string>();
    }
}
