/*
 * Shows the messages of the shared CommunicationProvider and fades the panel out after a delay.
 * Any change to the message list, any mouse movement and hovering over the placeholder make the
 * panel opaque and visible and cancel a pending fade. List changes and leaving with the mouse then
 * start a one-shot timer through FadeOut. Its tick plays a one-second opacity animation from 1 to
 * 0, after which the panel is hidden.
 */
using GeometryViewer.Controls;
using GeometryViewer.Util.Communication;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GeometryViewer.View.UserCommunication
{
    /// <summary>
    /// Interaction logic for MessageDisplay.xaml
    /// </summary>
    public partial class MessageDisplay : UserControl
    {
        private DispatcherTimer fadeOutTimer;
        private Storyboard fadeoutBoard;

        public MessageDisplay()
        {
            this.InitializeComponent();
            // FadeOut sets the interval before each start, so none is given here.
            this.fadeOutTimer = new DispatcherTimer();
            this.fadeOutTimer.Tick += this.FadeOutTimer_Tick;

            this.DataContext = CommunicationProvider.Instance;
            CommunicationProvider.Instance.Messages.CollectionChanged += this.Messages_CollectionChanged;

            //Setup the fadeout storyboard
            DoubleAnimation anim = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1)), FillBehavior.Stop);
            // With FillBehavior.Stop the animated opacity reverts to its set value when the
            // animation ends, so Storyboard_Completed has to hide the panel.
            this.fadeoutBoard = new Storyboard();
            this.fadeoutBoard.Children.Add(anim);
            Storyboard.SetTarget(anim, this.PART_MessageDisplayRoot);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            this.fadeoutBoard.Completed += this.Storyboard_Completed;


            this.Loaded += MessageDisplay_Loaded;
        }

        private void MessageDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetVisible();
        }

        private void FadeOutTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes each tick one-shot, and stopping and rewinding the
            // storyboard restarts a fade that is already running from full opacity.
            this.fadeOutTimer.Stop();
            this.fadeoutBoard.Stop();
            this.fadeoutBoard.Seek(TimeSpan.Zero);
            this.fadeoutBoard.Begin();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.PART_MessageDisplayRoot.Visibility = Visibility.Hidden;
            this.Opacity = 1;
        }

        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.fadeOutTimer.Stop();
            this.fadeoutBoard.Stop();
            this.PART_MessageDisplayRoot.Opacity = 1;
            this.PART_MessageDisplayRoot.Visibility = Visibility.Visible;
            // Keeps the last message in view before the fade is scheduled.
            this.PART_MessageScrollViewer.ScrollToBottom();
            this.FadeOut();
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.SetVisible();
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            this.FadeOut();
        }


        private void PART_MessageDisplayPlaceholder_MouseEnter(object sender, MouseEventArgs e)
        {
            this.SetVisible();
        }

        private void SetVisible()
        {
            this.fadeOutTimer.Stop();
            this.fadeoutBoard.Stop();
            this.PART_MessageDisplayRoot.Opacity = 1;
            this.PART_MessageDisplayRoot.Visibility = Visibility.Visible;
        }

        private void FadeOut()
        {
            if (CommunicationProvider.Instance.Messages.Count > 0)
            {
                // The newest message fades after its own VisibilityDuration only if it has no
                // actions or one of its actions is selected; otherwise no fade is scheduled and
                // the panel stays visible.
                if (CommunicationProvider.Instance.Messages.Last().Actions.Count == 0 ||
                    CommunicationProvider.Instance.Messages.Last().Actions.Any(x => x.IsSelected))
                {
                    this.fadeOutTimer.Interval = CommunicationProvider.Instance.Messages.Last().VisibilityDuration.Value;
                    this.fadeOutTimer.Start();
                }
            }
            else
            {
                // An empty list fades after one second.
                this.fadeOutTimer.Interval = TimeSpan.FromSeconds(1);
                this.fadeOutTimer.Start();
            }
        }
    }
}
