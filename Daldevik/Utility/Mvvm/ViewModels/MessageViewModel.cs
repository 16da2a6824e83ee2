/*
 * Backs a message window. SetIcon chooses the icon path for a MessageIcon, and the constructor
 * starts with Information. AddButton adds one ButtonViewModel child for each name. Clicking one of
 * those buttons stores its name in SelectedStringAction and closes the window that contains
 * UiView, so a caller reads the choice after the window closes.
 */
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using Daldevik.Utility.Mvvm.ModelViews;

namespace Daldevik.Utility.Mvvm.ViewModels
{
    public class MessageViewModel : ViewModel
    {

        public MessageViewModel()
        {
            SetIcon(MessageIcon.Information);
        }

        public FrameworkElement UIContent
        {
            get => GetValue<FrameworkElement>();
            set => SetValue(value);
        }

        public ViewButtons SelectedAction { get; private set; }
        public MessageIcon IconMessage { get; private set; }
        public string IconPath { get => GetValue<string>(); set => SetValue(value); }
        public string SelectedStringAction { get; private set; }
        /// <summary>
        /// A MessageIcon value not listed here leaves IconPath unchanged.
        /// </summary>
        public void SetIcon(MessageIcon messageIcon)
        {
            switch (messageIcon)
            {
                case MessageIcon.Information: IconPath = "MessageBox/StatusInformation_16x.svg"; break; ;
                case MessageIcon.Question: IconPath = "MessageBox/StatusHelp_16x.svg"; break;
                case MessageIcon.Error: IconPath = "MessageBox/ErrorSquiggleInactive_16x.svg"; break;
                case MessageIcon.Warning: IconPath = "MessageBox/StatusWarning_16x.svg"; break;
                case MessageIcon.InternetConnectionError: IconPath = "MessageBox/wifi-connection-offline.svg"; break;

            }

        }

        /// <summary>
        /// The names are copied with ToList before the loop, and each lambda captures its own item,
        /// so every button reports its own name.
        /// </summary>
        public void AddButton(IEnumerable<string> buttonNames)
        {
            foreach (var item in buttonNames.ToList())
            {
                var button = new ButtonViewModel();
                button.Title = item;
                button.Command = () =>
                {
                    SelectedStringAction = item;
                    Window.GetWindow(UiView).Close();
                };
                Children.Add(button);
            }

        }
    }
}
