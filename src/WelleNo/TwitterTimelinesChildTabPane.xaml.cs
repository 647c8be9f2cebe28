/*
 * Builds the timeline rows from statuses and passes their actions on. UpdateTimelines replaces
 * every row, and AddNewTweets inserts new rows above the rows already held. Both create rows
 * through CreateListItem, which subscribes this pane's handlers to each row. A click on a row's
 * reply, retweet or direct message image therefore comes out of the pane's matching event with
 * that row as argument. ShowProgress starts the progress animation; UpdateTimelines and Reset stop
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxleLio.Twitter;
using NLog;

namespace WelleNo
{
    /// <summary>
    /// The friends' timeline: one TwitterTimelineListItem per status, newest at the top; the
    /// rows' reply, retweet and direct message actions are passed on to the Twitter page.
    /// </summary>
    public partial class TwitterTimelinesChildTabPane : UserControl
    {
        #region Delegates

        public delegate void Action(TwitterTimelineListItem me);
        public event Action OnRetweetStatus;
        public event Action OnReplyToStatus;
        public event Action OnSendDirectMessage;

        #endregion

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public TwitterTimelinesChildTabPane()
        {
            InitializeComponent();
            // The pane starts with the progress animation stopped, until ShowProgress is called.
            progressControl.StopAnimating();
        }

        /// <summary>
        /// Removes every row, as after logging out.
        /// </summary>
        public void Reset()
        {
            spTimelines.Children.Clear();
            progressControl.StopAnimating();
        }

        public void ShowProgress()
        {
            progressControl.BeginAnimating();
        }

        /// <summary>
        /// Shows the timeline in place of the rows held.
        /// </summary>
        public void UpdateTimelines(VTTimeline timeline)
        {
            try
            {
                progressControl.StopAnimating();
                // Because the rows are cleared first, a failing status leaves only the rows added
                // before it; the exception is logged and not passed on.
                spTimelines.Children.Clear();
                foreach (VTTimeline.VTStatus status in timeline.Statuses)
                {
                    spTimelines.Children.Add(CreateListItem(status));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while showing the twitter timeline. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Puts the new statuses (newest first) above the rows held, in their order.
        /// </summary>
        public void AddNewTweets(VTTimeline timeline)
        {
            try
            {
                for (int i = 0; i < timeline.Statuses.Count; i++)
                {
                    // Inserting at index i keeps the statuses' own order above the held rows: new
                    // [A, B] on held [X, Y] gives [A, X, Y] and then [A, B, X, Y].
                    spTimelines.Children.Insert(i, CreateListItem(timeline.Statuses[i]));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while adding new tweets to the twitter timeline. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private TwitterTimelineListItem CreateListItem(VTTimeline.VTStatus status)
        {
            TwitterTimelineListItem item = new TwitterTimelineListItem();
            // Setting Status fills the row's labels and picture before the row is returned.
            item.Status = status;
            item.OnRetweetStatus += new TwitterTimelineListItem.Action(item_OnRetweetStatus);
            item.OnReplyToStatus += new TwitterTimelineListItem.Action(item_OnReplyToStatus);
            item.OnSendDirectMessage += new TwitterTimelineListItem.Action(item_OnSendDirectMessage);
            return item;
        }

        void item_OnRetweetStatus(TwitterTimelineListItem me)
        {
            // Without a subscriber, the row's action is dropped here.
            if (OnRetweetStatus != null)
                OnRetweetStatus(me);
        }

        void item_OnReplyToStatus(TwitterTimelineListItem me)
        {
            if (OnReplyToStatus != null)
                OnReplyToStatus(me);
        }

        void item_OnSendDirectMessage(TwitterTimelineListItem me)
        {
            if (OnSendDirectMessage != null)
                OnSendDirectMessage(me);
        }
    }
}
