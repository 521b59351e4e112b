/*
 * Turns the Android intent of an opened notification into an app action, and defers actions that
 * must wait until a page appears. HandleRemoteNotification checks the intent extras in a fixed
 * order: a remote notification id, then a ride recording marker, then a local notification flag
 * carrying key-value actions. ExecuteActionOnBackground overrides the base class hook. It attaches
 * a handler to the Appearing event of the page expected to be shown and runs the action from
 * there, or runs it at once when there is no main page.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Newtonsoft.Json;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Pages;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Droid.LocalServices.Notifications
{
    public class DroidRemoteNotificationExecutor : RemoteNotificationExecutorBase
    {
        /// <summary>
        /// The services are passed to the base class as factories instead of being resolved during
        /// construction.
        /// </summary>
        public DroidRemoteNotificationExecutor()
            : base(
                () => AppIoC.Resolve<INotificationService>(),
                () => AppIoC.Resolve<IThreadInvocationHelper>())
        {
        }

        public void HandleRemoteNotification(Intent intent, bool fromBackground)
        {
            if (intent != null)
            {
                if (intent.HasExtra("NotificationId"))
                {
                    // An id that is not a valid Guid does nothing. The other branches are not
                    // tried, because this branch was chosen only by the extra being present.
                    if (Guid.TryParse(intent.GetStringExtra("NotificationId"), out Guid id))
                    {
                        ExecuteRemoteNotificationAction(id, fromBackground);
                        LocalyticsXamarin.Android.Localytics.HandlePushNotificationOpened(intent);
                        return;
                    }
                }
                else if (intent.HasExtra("RideRecordingPendingIntent"))
                {
                    var mainDrawerPage = App.Current?.MainPage as MainDrawerPage;
                    var mainTabsPage = mainDrawerPage?.Detail as MainTabsPage;
                    var mainTabsModel = mainTabsPage?.BindingContext as MainTabsPageModel;
                    // Switches to the map tab only when the tab model can be reached and the map
                    // is not already active; otherwise the intent is ignored.
                    if (mainTabsModel?.AllTabs != null && !mainTabsModel.IsMapTabActive)
                    {
                        mainTabsModel.SetActiveTab(TabType.Map);
                        return;
                    }
                }
                else if (intent.HasExtra("LocalNotificationIndicator") && intent.GetBooleanExtra("LocalNotificationIndicator", false))
                {
                    // Every extra except the indicator becomes an action, with its value read as a
                    // string; empty or non-string extras are skipped. For example, extras
                    // {LocalNotificationIndicator: true, open: "ride"} yield the single action
                    // open=ride.
                    var allActionKeys = intent.Extras?.KeySet() ?? new HashSet<string>();
                    var actionsToInvoke = new Dictionary<string, string>();
                    foreach (var key in allActionKeys)
                    {
                        if (string.IsNullOrEmpty(key) || key == "LocalNotificationIndicator")
                        {
                            continue;
                        }
                        var value = intent.GetStringExtra(key);
                        if (string.IsNullOrEmpty(value)) continue;
                        actionsToInvoke.Add(key, value);
                    }
                    ExecuteLocalNotificationAction(actionsToInvoke, fromBackground);
                }
            }
        }

        protected override void ExecuteActionOnBackground(System.Action action)
        {
            var mainPage = App.Current?.MainPage;

            if (mainPage != null)
            {
                EventHandler appearingHandler = null;
                // appearingHandler is declared before it is assigned, so the second lambda can
                // refer to it and detach it from the page.
                appearingHandler = this.ExecuteActionThenUnhook<Page>(
                    (page) =>
                    {
                        action?.Invoke();
                    },
                    (page) =>
                    {
                        if (page != null)
                        {
                            page.Appearing -= appearingHandler;
                        }
                    });
                //if we found the main page to be the MainDrawerPage then try to get the current page
                //of this tabbed page.. otherwise hook into the main page's appearing event
                if (mainPage is MainDrawerPage drawerPage)
                {
                    EventHandler currentPageChangedHandler = null;
                    // When the detail is the tab page, the code waits for the next tab change. It
                    // then attaches appearingHandler to the newly current tab, so the action runs
                    // when that tab appears.
                    if (drawerPage is { Detail: MainTabsPage tabbedPage })
                    {
                        currentPageChangedHandler = this.ExecuteActionThenUnhook<MainTabsPage>(
                            (page) =>
                            {
                                if (page?.CurrentPage != null)
                                {
                                    page.CurrentPage.Appearing += appearingHandler;
                                }
                            },
                            (page) =>
                            {
                                if (page != null)
                                {
                                    page.CurrentPageChanged -= currentPageChangedHandler;
                                }
                            });
                        tabbedPage.CurrentPageChanged += currentPageChangedHandler;
                    }
                    else if (drawerPage.Detail != null && drawerPage.Flyout != null)
                    {
                        // When both detail and flyout are set, the action waits for the flyout to
                        // appear.
                        drawerPage.Flyout.Appearing += appearingHandler;
                    }
                    else
                    {
                        drawerPage.Appearing += appearingHandler;
                    }
                }
                else
                {
                    mainPage.Appearing += appearingHandler;
                }
            }
            else
            {
                // With no main page there is nothing to wait for, so the action runs immediately.
                action?.Invoke();
            }
        }
    }
}
