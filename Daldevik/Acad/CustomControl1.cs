/*
 * Declares a WPF control whose default style key is its own type, so a theme style keyed to it
 * supplies its look.
 */
namespace Daldevik.Acad
{
    using System.Windows;
    using System.Windows.Controls;

    public class CustomControl1 : Control
    {
        static CustomControl1()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomControl1), new FrameworkPropertyMetadata(typeof(CustomControl1)));
        }
    }
}
