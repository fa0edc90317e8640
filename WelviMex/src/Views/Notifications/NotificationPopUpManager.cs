/*
 * Shows notifications as topmost pop-up windows stacked in a grid at the bottom-right of the
 * desktop work area, where column 0 is the rightmost column and rows count upward from 1.
 * OpenNotificationPopUp creates a hidden window and adds it to OpenedNotifications, and the
 * collection's Add event picks the next slot, places the window and fades it in. When the model
 * raises OnClosingPopup, the pop-up is removed from the collection. The Remove event then shifts
 * the later pop-ups to fill the gap and fades the window out before closing it. A 30-second timer
 * closes expired auto-close pop-ups.
 */
using Garrora.CertificateBuilder.Core.Network;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media.Animation;

namespace WelviMex.Views.Notifications
{
    public class NotificationPopUpManager
    {
        /// <summary>
        /// Screen steps use these sizes plus 5 pixels, while MAX_ROW divides by the height plus 10.
        /// </summary>
        public const int NOTIFICATION_WIDTH = 350;
        public const int NOTIFICATION_HEIGHT = 120;
        public const int NOTIFCATION_PADDING = 5;
        public bool UseNotificationPopUps { get; set; }

        /// <summary>
        /// Read once at construction, so later changes to the work area do not affect placement.
        /// </summary>
        private Rect desktopWorkingArea = SystemParameters.WorkArea;
        public ObservableCollection<NotificationPopUp> OpenedNotifications { get; set; } = new ObservableCollection<NotificationPopUp>();

        /// <summary>
        /// Rows per column: a column fills rows 1 to MAX_ROW before the next column to its left is
        /// used.
        /// </summary>
        private int MAX_ROW;
        public NotificationPopUpManager()
        {
            // E.g. a work area bottom of 1040 gives floor((1040 - 25) / 130) = floor(7.8) = 7
            // rows.
            MAX_ROW = (int)Math.Floor((desktopWorkingArea.Bottom - STATUS_BAR_HEIGHT) / (NOTIFICATION_HEIGHT + 10));

            UseNotificationPopUps = true;

            OpenedNotifications.CollectionChanged += OpenedNotifications_CollectionChanged;
            autoCloseTimer = new Timer();
            autoCloseTimer.Interval = TimeSpan.FromSeconds(30).TotalMilliseconds;
            autoCloseTimer.Elapsed += AutoCloseTimer_Elapsed;
        }



        private void OpenedNotifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                WorkOutGridPositioning(e.NewItems[0] as NotificationPopUp, e.Action);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                WorkOutGridPositioning(e.OldItems[0] as NotificationPopUp, e.Action);
            }
            // The timer runs only while at least one pop-up is open.
            autoCloseTimer.Enabled = OpenedNotifications.Count > 0;
        }


        public void OpenNotificationPopUp(NotificationItemModel item, bool autoClose, TimeSpan? autoCloseIn, bool closeNotificationOnPopUpClose)
        {
            if (UseNotificationPopUps)
            {
                // By the time Invoke returns, the pop-up has been added, given a slot and started
                // fading in through the Add event.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var notificationPopUp = new NotificationPopUp(item, autoClose, autoCloseIn, closeNotificationOnPopUpClose);

                    notificationPopUp.Topmost = true;
                    notificationPopUp.ShowActivated = false;
                    // Kept hidden until AnimatePopup has set its position and made it visible.
                    notificationPopUp.Visibility = Visibility.Hidden;

                    OpenedNotifications.Add(notificationPopUp);
                });

                // Each call attaches another handler to the model.
                item.OnClosingPopup += Item_OnClosingPopup;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so closing is marshalled to the
        /// UI thread. Expiry is checked only every 30 seconds, so a pop-up can stay open up to
        /// about that long past its time.
        /// </summary>
        private void AutoCloseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var autoCloseItems = OpenedNotifications.ToList().FindAll(item => item.AutoClose);

            for (int i = 0; i < autoCloseItems.Count; i++)
            {
                var item = autoCloseItems[i];
                var x = item.Notification;

                if (item.IsMouseOverPopUp)
                {
                    continue;
                }

                // E.g. opened at t = 0 with a 10-second AutoCloseTime, it closes on the first tick
                // after t = 10 s. Auto-close pop-ups need AutoCloseTime set, since .Value is read
                // here.
                if (item.DateOpened.Add(item.AutoCloseTime.Value) < DateTime.Now)
                {
                    //Invoke as mayb in on other thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.Notification.CloseNotification(item);
                    });

                }
            }
        }

        /// <summary>
        /// Goes through the model's CloseNotification with the pop-up. Nothing happens if no open
        /// pop-up shows this item.
        /// </summary>
        public void CloseNotification(NotificationItemModel item)
        {
            var PopUp = OpenedNotifications.ToList().Find(n => n.Notification == item);
            if (PopUp != null)
            {
                //Invoke as mayb in on other thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PopUp.Notification.CloseNotification(PopUp);
                });
            }
        }

        public void CloseAllNotifications()
        {
            // ToList snapshots the pop-ups, so the loop is unaffected if closing removes entries
            // from OpenedNotifications.
            OpenedNotifications.ToList().ForEach(n => 
            { 
                //Invoke as mayb in on other thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    n.Notification.CloseNotification(n);
                });
            });
        }

        private void Item_OnClosingPopup(NotificationItemModel popupModel, object parent)
        {
            var sawPoup = OpenedNotifications.FirstOrDefault(o => o.Notification == popupModel);
            if (sawPoup is object)
            {
                // When the pop-up's RemoveNotificationOnClose flag is set, the notification is
                // also dropped from the application-wide list.
                if (sawPoup.RemoveNotificationOnClose is true)
                {
                    App.ApplicationContainer.Notifications.RemoveNotification(sawPoup.Notification, false);
                }
                // The Remove event that follows fades the window out and closes the gap it leaves.
                OpenedNotifications.Remove(sawPoup);
            }
        }

        #region GridPositioning
        /// <summary>
        /// Returns the pop-ups after the given [column, row] in filling order. These are the higher
        /// rows in the same column and every pop-up in a higher-numbered column.
        /// </summary>
        private List<NotificationPopUp> GetNotificationsAbove(int[] currentXY)
        {
            var opened = OpenedNotifications.ToList();
            List<NotificationPopUp> lst = new List<NotificationPopUp>();
            lst.AddRange(opened.FindAll(o => (o.GridRow > currentXY[1] && o.GridColumn == currentXY[0]) || (o.GridColumn > currentXY[0])));
            return lst;
        }


        // The Current Columns is a handy way of working out the remianing columns from the
        // left. Usin recersive methods the current col + 1 is refrenced until all colums are
        // The max.
        private void RepositionOnRemove(int[] removedPosition, int currentColumn, List<NotificationPopUp> allNotificationsAbove)
        {
            // In the removed column, everything above drops one row. In each later column, the
            // row-1 pop-up moves to MAX_ROW of the previous column and the rest drop a row. E.g.
            // with MAX_ROW 7, column 0 full and column 1 using rows 1-2, removing column 0 row 3
            // turns rows 4-7 into 3-6. Column 1 row 1 then becomes column 0 row 7, and column 1
            // row 2 becomes row 1.
            var notificationsBasedOnColumn = allNotificationsAbove.FindAll(n => n.GridColumn == currentColumn);

            if (currentColumn == removedPosition[0])
            {
                notificationsBasedOnColumn.ForEach(o => o.GridRow--);
            }
            else
            {
                var poup = notificationsBasedOnColumn.Find(o => o.GridRow == 1);
                if (poup is object)
                {
                    poup.GridColumn--;
                    poup.GridRow = MAX_ROW;
                    notificationsBasedOnColumn.Remove(poup);
                    notificationsBasedOnColumn.ForEach(o => o.GridRow--);
                }
            }
            // Recursion stops when currentColumn reaches the column count needed for the remaining
            // pop-ups: ceil(8 / 7) = 2 in that example.
            var max = (int)Math.Ceiling((double)OpenedNotifications.Count / MAX_ROW);
            if (currentColumn < max)
            {
                RepositionOnRemove(removedPosition, ++currentColumn, allNotificationsAbove);
            }
        }
        #endregion

        private const double STATUS_BAR_HEIGHT = 25d;
        private Timer autoCloseTimer;

        private void ClosePopupAction(NotificationPopUp popup)
        {
            if (popup is object)
            {
                // [column, row] of the closing pop-up, taken before any other pop-up is moved.
                int[] removedPostion = new int[] { popup.GridColumn, popup.GridRow };

                List<NotificationPopUp> lst = GetNotificationsAbove(removedPostion);

                RepositionOnRemove(removedPostion, popup.GridColumn, lst);

                // Moved pop-ups jump straight to their new screen position without animation.
                foreach (var x in lst)
                {
                    var xy = GetScreenPostion(new int[] { x.GridColumn, x.GridRow });
                    SetPositioning(x, xy[1], xy[0]);
                }
            }
        }

        #region POSITIONING
        /// <summary>
        /// Count already includes the pop-up just added, so the last column is (Count - 1) /
        /// MAX_ROW, and the slot is one row above that column's highest row. E.g. with MAX_ROW 7,
        /// an eighth pop-up gets column 7 / 7 = 1 and, if column 1 is empty, row 1.
        /// </summary>
        private int[] GetAvalibleSlot()
        {
            int[] gridPositioning = new int[2];

            int maxRow = 0;
            int maxCol = (OpenedNotifications.Count - 1) / MAX_ROW;

            var gridUsedSlots = new int[maxCol + 1];

            for (int i = 0; i < gridUsedSlots.Length; i++)
            {
                var col = OpenedNotifications.ToList().FindAll(o => o.GridColumn == i);
                maxRow = 0;
                foreach (var x in col)
                {
                    if (x.GridRow > maxRow)
                    {
                        maxRow = x.GridRow;
                    }
                }
                gridUsedSlots[i] = maxRow;
            }

            gridPositioning[0] = maxCol;
            gridPositioning[1] = maxRow + 1;

            return gridPositioning;
        }



        private double[] GetScreenPostion(int[] gridPos, bool isColZero = false)
        {
            // Column c sits (c + 1) * 355 pixels left of the right edge, and row r sits r * 125
            // pixels up from the bottom.
            double[] startPostion = new double[2] {
                 ((gridPos[0] + 1) * (NOTIFICATION_WIDTH + 5)),
                 ((gridPos[1]) *  (NOTIFICATION_HEIGHT + 5)),
            };

            double[] endPostion = new double[2];


            if (isColZero is false)
            {
                // Returned as [left, top]. E.g. Right 1920 and Bottom 1040 with column 0, row 1
                // give left 1565 and top 1040 - 25 - 125 = 890.
                endPostion[0] = desktopWorkingArea.Right - startPostion[0];
                endPostion[1] = desktopWorkingArea.Bottom - STATUS_BAR_HEIGHT - startPostion[1];
            }
            else
            {
                // The left edge equals the work area's right edge, which is just off screen.
                endPostion[0] = desktopWorkingArea.Right;
                endPostion[1] = desktopWorkingArea.Bottom - STATUS_BAR_HEIGHT - startPostion[1];
            }

            return endPostion;
        }

        private void WorkOutGridPositioning(NotificationPopUp currentpopUp, NotifyCollectionChangedAction addOrRemove)
        {
            if (addOrRemove == NotifyCollectionChangedAction.Add)
            {
                // The slot must be set before AnimatePopup, which derives the screen position from
                // GridColumn and GridRow.
                int[] gridPositioning = GetAvalibleSlot();

                currentpopUp.GridColumn = gridPositioning[0];
                currentpopUp.GridRow = gridPositioning[1];

                AnimatePopup(currentpopUp, addOrRemove);
            }
            else if (addOrRemove == NotifyCollectionChangedAction.Remove)
            {
                AnimatePopup(currentpopUp, addOrRemove);
            }
        }


        private void SetPositioning(NotificationPopUp currentpopUp, double top, double endLeft)
        {
            // SetCurrentValue moves the window without replacing any binding on Top or Left.
            currentpopUp.SetCurrentValue(Window.TopProperty, top);
            currentpopUp.SetCurrentValue(Window.LeftProperty, endLeft);
        }

        private void AnimatePopup(NotificationPopUp currentpopUp, NotifyCollectionChangedAction addOrRemove)
        {
            var container = GetAnimiationFromType(currentpopUp, addOrRemove);

            if (addOrRemove == NotifyCollectionChangedAction.Add)
            {
                SetPositioning(currentpopUp, container.Top, container.EndLeft);
                currentpopUp.ShowActivated = false;
                currentpopUp.Visibility = Visibility.Visible;
            }

            if (container is object)
            {
                if (addOrRemove == NotifyCollectionChangedAction.Remove)
                {
                    // Only removals get this callback, which moves the later pop-ups into the gap.
                    container.CloseCallbackAction = ClosePopupAction;
                }

                container.RunAnimation(currentpopUp, addOrRemove);
            }
        }

        #endregion

        #region ANIMATION

        /// <summary>
        /// Holds the positions and opacity animation for one pop-up. For a removal, it also keeps
        /// the pop-up so the window can be closed once the fade ends.
        /// </summary>
        public class AnimationContainer
        {
            private NotificationPopUp Popup;
            public DependencyProperty AnimatedPropery { get; set; }
            public AnimationTimeline Animation { get; set; }

            public double StartLeft { get; set; }
            public double EndLeft { get; set; }
            public double Top { get; set; }

            public Action<NotificationPopUp> CloseCallbackAction { get; set; }

            public void RunAnimation(NotificationPopUp popup, NotifyCollectionChangedAction action)
            {
                if (action == NotifyCollectionChangedAction.Remove)
                {
                    Popup = popup;

                    if (Animation is object)
                    {
                        Animation.Completed += Animation_Completed;
                    }
                }
                // The callback runs as the fade-out starts, so the other pop-ups move while this
                // one is still fading.
                CloseCallbackAction?.Invoke(Popup);

                popup.BeginAnimation(AnimatedPropery, Animation);
            }

            private void Animation_Completed(object sender, EventArgs e)
            {
                Popup.Close();
            }
        }

        public AnimationContainer GetAnimiationFromType(NotificationPopUp item, NotifyCollectionChangedAction action)
        {
            var gridPos = new int[2] { item.GridColumn, item.GridRow };

            var endXY = GetScreenPostion(gridPos);

            // The width of the grid is used so the pop doesnt appear in the space its animating off to
            // and allows us to show the next not in its place
            var counter = gridPos[0];
            // Column 0 starts from the right edge. Any other column c uses the left of column c -
            // 1, one column nearer the right edge.
            if (counter > 0)
            {
                counter = counter - 1;
            }

            var offScreenStart = GetScreenPostion(new int[2] { (counter), gridPos[1] }, gridPos[0] == 0);

            var container = new AnimationContainer();

            if (action == NotifyCollectionChangedAction.Add)
            {
                // Additions go from the neighbouring position to the slot and removals the
                // reverse. Only opacity is animated, and Top and EndLeft place added pop-ups.
                container.EndLeft = endXY[0];
                container.StartLeft = offScreenStart[0];
            }
            else
            {
                container.EndLeft = offScreenStart[0];
                container.StartLeft = endXY[0];
            }
            container.Top = endXY[1];

            var type = item.Notification.Type;

            if (action == NotifyCollectionChangedAction.Add)
            {
                // Fades in over one second, and removals fade out over the same time.
                container.Animation = new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromMilliseconds(1000))
                };

            }
            else
            {
                container.Animation = new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(1000))
                };
            }

            container.AnimatedPropery = UIElement.OpacityProperty;

            return container;
        }


        #endregion

    }
}
