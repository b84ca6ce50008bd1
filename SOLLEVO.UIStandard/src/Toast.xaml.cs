using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace SOLLEVO.UIStandard
{
    public class Toast : Window, System.Windows.Markup.IComponentConnector
    {

        private readonly Storyboard _hideStoryboard;

        internal Border Root;

        internal TextBlock TextBlock;

        private bool _contentLoaded;

        public Toast()
        {
            this.InitializeComponent();
            SourceInitialized += this.Toast_SourceInitialized;
            this.SizeChanged += Toast_SizeChanged;
            this._hideStoryboard = this.Resources["UnloadedStoryboard"] as Storyboard;
            if (this._hideStoryboard != null)
            {
                this._hideStoryboard.Completed += this.HideStoryboard_Completed;
            }
        }

        private void Toast_SourceInitialized(object sender, System.EventArgs e)
        {
            SourceInitialized -= Toast_SourceInitialized;
            this.SetWindowNoActivate();
            this.HideInTaskView();
        }

        private void HideStoryboard_Completed(object sender, System.EventArgs e)
        {
            this.Close();
        }

        public void Show(string message)
        {
            this._hideStoryboard?.Stop();
            this.TextBlock.Text = message;
            this.Show();
        }

        public void HideToast()
        {
            this._hideStoryboard?.Begin();
        }

        private void Toast_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            this.Top = SystemParameters.PrimaryScreenHeight - 200;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/SOLLEVO.UIStandard;component/styles_/toast.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.Root = (Border)target;
                    break;
                case 2:
                    this.TextBlock = (System.Windows.Controls.TextBlock)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
