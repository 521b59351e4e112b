/*
 * Renders the bottom tab page on Android by extending the AppCompat tabbed renderer.
 * OnElementChanged reads the base's private relative layout by reflection, finds the view pager
 * and bottom navigation bar inside it, and attaches a full-width action button to the bar.
 * OnLayout then measures and places these views itself, sizes the page area above the bar and
 * restyles each tab label on every pass. Event hub messages, delivered on the UI thread, show or
 * hide the bar and the button and swap the home tab icon. The CurrentPage setter and the property
 * handlers copy a page's tab bar visibility onto the tabbed page, and the pagesChanged and
 * isShiftModeSet flags, set when the tab collection changes, make the next selection and layout
 * redo their work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using AndroidX.AppCompat.View.Menu;
using AndroidX.ViewPager.Widget;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Internal;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Droid.Utils;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DalleVik.Portable.Pages;
using System.ComponentModel;
using DalleVik.Portable.Common.Events;
using Android.Content.Res;
using DalleVik.Portable.Models;

[assembly: ExportRenderer(typeof(BottomTabbedPage), typeof(BottomTabbedPageRenderer))]

namespace DalleVik.Droid.CustomRenderers
{

    public class BottomTabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer, Google.Android.Material.Navigation.NavigationBarView.IOnItemSelectedListener
    {
        /// <summary>
        /// Packs and unpacks Android measure specs by hand: the mode sits in the top two bits and
        /// the size in the low 30 bits.
        /// </summary>
        private static class MeasureSpecFactory
        {
            public static int GetSize(int measureSpec)
            {
                // Clears the two mode bits to leave the size; for the spec built below from 1080
                // and AtMost, this gives back 1080.
                return measureSpec & ~(0x03 << 30);
            }

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                // Adding works like OR-ing because the mode holds only the top bits and a valid
                // size fits in the low 30; 1080 plus int.MinValue (the AtMost bit pattern) gives
                // -2147482568, whose low bits still read 1080.
                return size + (int)mode;
            }
        }

        /// <summary>
        /// Watches the pager after the renderer attaches: the first time a page other than the
        /// first is selected, it tells the first child page it has disappeared and then removes
        /// itself through the supplied callback.
        /// </summary>
        private class FirstRenderOnPageChangeListener : Java.Lang.Object, AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener
        {
            readonly Action<AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener> removeListener;
            readonly Func<TabbedPage> tabbedPageProvider;
            /// <summary>
            /// Stays true while only page 0 (or an empty tab list) has been seen, so selecting page
            /// 0 first leaves the listener in place.
            /// </summary>
            bool firstRender;

            public FirstRenderOnPageChangeListener(Action<AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener> removeListener, Func<TabbedPage> tabbedPageProvider)
            {
                this.removeListener = removeListener;
                this.tabbedPageProvider = tabbedPageProvider;
                this.firstRender = true;
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }

            public void OnPageScrollStateChanged(int state) { }

            public void OnPageSelected(int position)
            {
                // The page is fetched through the callback at selection time, so a renderer that
                // has lost its element yields null and nothing happens.
                var parentElement = tabbedPageProvider?.Invoke();
                if (this.firstRender && position != 0 && parentElement != null) 
                {
                    if (parentElement.Children?.Count > 0) 
                    {
                        parentElement?.Children?.ElementAtOrDefault(0)?.SendDisappearing();
                        this.firstRender = false;
                        // Detaches from the pager, so the Disappearing call happens at most once
                        // per listener.
                        removeListener?.Invoke(this);
                    }
                }
            }
        }

        /// <summary>
        /// Set when the tab collection changes and cleared by the next OnNavigationItemSelected, so
        /// the first selection afterwards reaches the base handler instead of being treated as a
        /// reselect.
        /// </summary>
        private bool pagesChanged = false;
        /// <summary>
        /// Shift mode is applied once per tab set; a pages change clears this so the next OnLayout
        /// applies it again.
        /// </summary>
        bool isShiftModeSet = false;
        /// <summary>
        /// Becomes true once any tab item has received its content description, which stops the
        /// per-draw search.
        /// </summary>
        private bool tabsSet = false;
        private Android.Widget.Button buttonOverlay;
        private AndroidX.ViewPager.Widget.ViewPager viewPager;
        private Android.Widget.RelativeLayout relativeLayout;

        Page currentPage;
        /// <summary>
        /// Tracks the shown tab page so its tab bar visibility setting follows it: on each change
        /// the handler moves from the old page to the new one, and the new page's value is copied
        /// to the tabbed page at once.
        /// </summary>
        protected Page CurrentPage
        {
            get { return currentPage; }
            set
            {
                // Assigning the same page again returns early, so the handler is never attached
                // twice to one page.
                if (currentPage == value)
                {
                    return;
                }

                if (currentPage != null)
                {
                    currentPage.PropertyChanged -= CurrentPage_PropertyChanged;
                }

                currentPage = value;
                if (currentPage != null)
                {
                    // Without an element there is nowhere to copy the value; the subscription
                    // below still starts, and later changes are forwarded once Element exists.
                    if (Element != null)
                    {
                        var isVisible = currentPage.GetIsBottomTabBarVisible();
                        Element.SetIsBottomTabBarVisible(isVisible);
                    }

                    currentPage.PropertyChanged += CurrentPage_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Holds the bottom bar found in OnElementChanged without keeping it alive; each use goes
        /// through TryGetTarget and skips its work when the view is gone or was never found.
        /// </summary>
        private WeakReference<Google.Android.Material.BottomNavigation.BottomNavigationView> weakBottomNav = 
            new WeakReference<Google.Android.Material.BottomNavigation.BottomNavigationView>(null);

        public BottomTabbedPageRenderer(Context context) : base(context)
        {
            // Both subscriptions deliver on the UI thread, so the handlers can change views
            // directly.
            var eventHub = AppIoC.Resolve<IEventHub>();
            eventHub.SubscribeOnUiThread<TabBarMessage>(OnTabBarMessageRecieved);

            eventHub.SubscribeOnUiThread<SelectedVehicleChangedMessage>((msg) =>
            {
                // ObjectDisposedException is swallowed because a message can arrive after this
                // renderer's native views have been disposed.
                try
                {
                    var newVehicle = msg.NewVehicle as Portable.Models.Vehicle;
                    if (newVehicle != null)
                    {
                        SetGarageIcon(newVehicle);
                    }
                } 
                catch (ObjectDisposedException)
                {
                }
            });
        }

        /// <summary>
        /// Tapping the tab that is already selected raises the page's reselected event and returns
        /// false without calling the base; any other tap, or the first tap after the tabs change,
        /// clears pagesChanged and lets the base switch pages.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            if (!pagesChanged &&
                this.Element is BottomTabbedPage bottomTabbedPage &&
                weakBottomNav.TryGetTarget(out var nav) &&
                item.ItemId == nav.SelectedItemId)
            {
                (this.Element as ExtendedTabbedPage).InvokeCurrentPageReselected();
                return false;
            }
            else
            {
                pagesChanged = false;
                return base.OnNavigationItemSelected(item);
            }
        }

        /// <summary>
        /// Builds the full-width button used for Done, Cancel and Submit actions, hidden until a
        /// TabBarMessage asks for it, and adds it to the bottom bar.
        /// </summary>
        internal void SetupButtonOverlay()
        {
            int[] androidColors = new int[]
            {
                ColorPalette.Gray.ToAndroid(),
                ColorPalette.Gray.ToAndroid(),
                ColorPalette.PrimaryAppColor.ToAndroid()
            };

            // ColorStateList takes the first state set that matches, so pressed and disabled both
            // draw gray and only an enabled, unpressed button uses the primary color.
            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StatePressed },
                new int[] { -Android.Resource.Attribute.StateEnabled },
                new int[] { -Android.Resource.Attribute.StatePressed }
            };


            var btnStateList = new ColorStateList(states, androidColors);
            

            // Height is 56 dp converted to pixels and rounded: at density 3, 56 * 3 + 0.5 = 168.5,
            // cast to 168.
            var nativeLayout = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                (int)(56 * MainActivity.Activity.Resources.DisplayMetrics.Density + 0.5f));

            // With StateListAnimator cleared, pressing the button does not animate its elevation.
            this.buttonOverlay = new Android.Widget.Button(this.Context)
            {
                LayoutParameters = nativeLayout,
                Visibility = ViewStates.Gone,
                Typeface = Typeface.CreateFromAsset(this.Context.Assets, CustomFontFamily.DefaultButton),
                StateListAnimator = null
            };

            buttonOverlay.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)FontHelper.Medium);
            buttonOverlay.SetTextColor(btnStateList);
            buttonOverlay.SetBackgroundColor(ColorPalette.LightGray.ToAndroid());
            // The published type is DoneButtonPressed whatever text the button shows.
            buttonOverlay.Click += (sender, args) => PublishDoneMessage();
            // If the bar was not found the button is still created but not attached, and message
            // handlers still change it.
            if (weakBottomNav.TryGetTarget(out Google.Android.Material.BottomNavigation.BottomNavigationView nav))
                nav.AddView(this.buttonOverlay);
        }

        /// <summary>
        /// Moves the PagesChanged subscription to the new element, then locates the base renderer's
        /// native views and prepares them.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.PagesChanged -= TabbedPage_PagesChangedHandler;
            }

            if (e.NewElement != null)
            {
                e.NewElement.PagesChanged += TabbedPage_PagesChangedHandler;
            }

            if (Element != null)
            {
                // The base renderer keeps its layout in a private field, so it is read by
                // reflection; this depends on that field name existing in the base class.
                var relativeLayoutFieldInfo = typeof(Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer).GetField("_relativeLayout", BindingFlags.NonPublic | BindingFlags.Instance);
                this.relativeLayout = relativeLayoutFieldInfo?.GetValue(this) as Android.Widget.RelativeLayout;

                // Only direct children are checked; if several match, the last ViewPager and
                // bottom bar found are kept.
                for (int i = 0; i < this.relativeLayout.ChildCount; i++)
                {
                    if (this.relativeLayout.GetChildAt(i) is AndroidX.ViewPager.Widget.ViewPager vp)
                    {
                        viewPager = vp;
                    }
                    else if (this.relativeLayout.GetChildAt(i) is Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView)
                    {
                        weakBottomNav.SetTarget(bottomNavigationView);

                        // Selected tab titles use the primary color and all others black.
                        int[][] states = new int[][]
                        {
                            new int[] { Android.Resource.Attribute.StateSelected },
                            new int[] { -Android.Resource.Attribute.StateSelected }
                        };

                        int[] androidColors = new int[]
                        {
                            ColorPalette.PrimaryAppColor.ToAndroid(),
                            ColorPalette.Black.ToAndroid()
                        };

                        ColorStateList myList = new ColorStateList(states, androidColors);

                        bottomNavigationView.ItemTextColor = myList;
                    }
                }

                // Runs after the loop so weakBottomNav is already set and the button can be
                // attached to the bar.
                SetupButtonOverlay();


                if(viewPager != null)
                {
                    // The removal callback reads the viewPager field when it runs, so it removes
                    // from whichever pager the renderer holds at that time.
                    FirstRenderOnPageChangeListener firstRenderListener = new FirstRenderOnPageChangeListener((listener) => {
                        viewPager?.RemoveOnPageChangeListener(listener);
                    }, () => this.Element);
                    viewPager.AddOnPageChangeListener(firstRenderListener);
                }
            }

        }

        /// <summary>
        /// Replaces the base layout pass: measures the container, gives the pages an area that
        /// stops above a visible bottom bar, lays out the children, then restyles tab labels and
        /// reapplies shift mode.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var viewPager = this.viewPager;
            var context = this.Context;
            IPageController tabbedPage = this.Element;

            var width = r - l;
            var height = b - t;

            // A zero-size pass returns at once, skipping the label styling and shift mode as well.
            if (width <= 0 || height <= 0)
                return;

            relativeLayout.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));

            // The pager gets AtMost specs built by MeasureSpecFactory, since int.MinValue is the
            // AtMost bit pattern.
            viewPager.Measure(MeasureSpecFactory.MakeMeasureSpec(width, (MeasureSpecMode)int.MinValue),
                MeasureSpecFactory.MakeMeasureSpec(height, (MeasureSpecMode)int.MinValue));

            if (width > 0 && height > 0)
            {
                if (weakBottomNav.TryGetTarget(out var bottomNav))
                {
                    // ContainerArea is in device-independent units, so pixel sizes go through
                    // FromPixels; a Gone bar takes no space, otherwise e.g. 2000 px with a 168 px
                    // bar leaves 1832 px for pages.
                    tabbedPage.ContainerArea = new Rectangle(0, 0, context.FromPixels(width), context.FromPixels(height - ((bottomNav.Visibility == ViewStates.Gone) ? 0 : bottomNav.MeasuredHeight)));
                }

                // Calls the base renderer's private padding method by reflection with the bar's
                // height, or 0 when the bar is Gone; this depends on the base class keeping that
                // method name.
                var method = typeof(Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer).GetMethod("SetNavigationRendererPadding", BindingFlags.NonPublic | BindingFlags.Instance);
                if (weakBottomNav.TryGetTarget(out var paddingNav))
                {
                    method.Invoke(this, new object[] { 0, (paddingNav.Visibility == ViewStates.Gone) ? 0 : paddingNav.MeasuredHeight });
                }

                viewPager.Layout(0, 0, width, b);

                // The container is measured again after the pager and padding changes, so its
                // final layout uses current sizes.
                relativeLayout.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));

                relativeLayout.Layout(0, 0, relativeLayout.MeasuredWidth, relativeLayout.MeasuredHeight);
            }

            // Asks each child page's renderer to lay out again; see UpdateLayout for how headless
            // layouts are handled.
            UpdateLayout(((IElementController)Element).LogicalChildren);

            if (weakBottomNav.TryGetTarget(out var nav))
            {
                // The bar's first child holds one item view per tab; in each, child 1 is the label
                // group with the small label at index 0 and the large label at index 1.
                var menuView = (ViewGroup)nav.GetChildAt(0);
                int childCount = menuView.ChildCount;
                for (int i = 0; i < childCount; i++)
                {
                    var item = (Google.Android.Material.BottomNavigation.BottomNavigationItemView)menuView.GetChildAt(i);
                    var itemView = ((ViewGroup)item).GetChildAt(1);

                    // GetDimension returns pixels; dividing by density gives back the dp value,
                    // e.g. 36 px at density 3 is 12, which TextSize then treats as sp.
                    float textSize = this.Resources.GetDimension(Resource.Dimension.bottom_tab_text_size) / this.Resources.DisplayMetrics.Density;

                    var smallLabel = (TextView)((ViewGroup)itemView).GetChildAt(0);
                    smallLabel.TextSize = textSize;
                    // Both labels get the same size and no padding, so a selected tab's title is
                    // drawn at the same size as the others.
                    smallLabel.SetPadding(0, 0, 0, 0);

                    var largeLabel = (TextView)((ViewGroup)itemView).GetChildAt(1);
                    largeLabel.TextSize = textSize;
                    largeLabel.SetPadding(0, 0, 0, 0);
                }
            }

            // Runs last, after the bar is laid out; once applied it does nothing until the tabs
            // change.
            SetShiftMode();
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new current page goes through the CurrentPage setter so the bar visibility follows
            // that page.
            if (e.PropertyName == "CurrentPage")
            {
                this.CurrentPage = Element.CurrentPage;
            }
            else if (e.PropertyName == (PageExtensions.IsBottomTabBarVisibleProperty.PropertyName))
            {
                // The value read is whether the bar should be visible; true shows the bar and false
                // removes it.
                var isVisible = PageExtensions.GetIsBottomTabBarVisible(Element);
                if (weakBottomNav.TryGetTarget(out Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView))
                {
                    if (isVisible)
                    {
                        bottomNavigationView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        bottomNavigationView.Visibility = ViewStates.Gone;
                    }
                }
            }

            // The base handler runs after the custom handling, for every property.
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Sets tab content descriptions on draw, when the bar's item views exist; a failure is
        /// swallowed, leaving tabsSet false so the next draw tries again.
        /// </summary>
        protected override void DispatchDraw(Android.Graphics.Canvas canvas)
        {
            if (!tabsSet)
            {
                try
                {               
                    if(!tabsSet)
                        SetTabsContentDescription(this);   
                }
                catch { }
            }
            base.DispatchDraw(canvas);
        }
        
        /// <summary>
        /// Forwards a change of the current page's tab bar visibility to the tabbed page, whose own
        /// property change then shows or hides the bar in OnElementPropertyChanged.
        /// </summary>
        private void CurrentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Page updatedPage))
            {
                return;
            }

            if (e.PropertyName == PageExtensions.IsBottomTabBarVisibleProperty.PropertyName && Element != null)
            {
                var isVisible = updatedPage.GetIsBottomTabBarVisible();
                Element.SetIsBottomTabBarVisible(isVisible);
            }
        }

        /// <summary>
        /// Searches the view tree, last child first, for bottom bar item views and gives each the
        /// AutomationId of the tab page at the same index, so items must sit in their parent in tab
        /// order.
        /// </summary>
        void SetTabsContentDescription(ViewGroup viewGroup)
        {
            if (tabsSet)
                return;

            for (int i = viewGroup.ChildCount - 1; i >= 0; i--)
            {
                var element = viewGroup.GetChildAt(i);

                if (element is Google.Android.Material.BottomNavigation.BottomNavigationItemView itemView)
                {
                    // ElementAt throws when the view index is past the last tab; DispatchDraw
                    // swallows that.
                    var page = Element.Children.ElementAt(i);
                    itemView.ContentDescription = page.AutomationId;
                    // The flag stops further recursive calls, but the loop still finishes the
                    // current group, so all sibling items are labelled.
                    this.tabsSet = true;
                }
                else if (element is ViewGroup vGroup && vGroup.ChildCount > 0){
                    SetTabsContentDescription(vGroup);
                }               
            }
        }

        /// <summary>
        /// Asks the renderer of each visual child to update its layout. A headless layout has no
        /// renderer of its own, so its children are handled recursively instead.
        /// </summary>
        static void UpdateLayout(IEnumerable<Element> children)
        {
            foreach (Element child in children)
            {
                var visualChild = child as VisualElement;
                if (visualChild == null)
                    continue;

                var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(visualChild);
                if (renderer == null && CompressedLayout.GetIsHeadless(visualChild))
                {
                    UpdateLayout(visualChild.LogicalChildren);
                }

                if (renderer == null)
                    continue;
                renderer.UpdateLayout();
            }
        }

        /// <summary>
        /// Applies the utility's shift mode setting to the bar once per tab set; nothing happens
        /// with no tabs or no bar, and an exception leaves isShiftModeSet false so the next layout
        /// retries.
        /// </summary>
        void SetShiftMode()
        {
            if (this.Element == null || this.Element.Children == null || this.Element.Children.Count == 0)
                return;

            try
            {
                if (!this.isShiftModeSet && weakBottomNav.TryGetTarget(
                        out Google.Android.Material.BottomNavigation.BottomNavigationView bottomNav))
                {
                    BottomTabbedPageUtilities.SetShiftMode(bottomNav, false, false);
                    isShiftModeSet = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the tab set as changed and requests layout, so OnLayout restyles the new items and
        /// applies shift mode again.
        /// </summary>
        private void TabbedPage_PagesChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                pagesChanged = true;
                isShiftModeSet = false;
                this.RequestLayout();
            }
            catch (ObjectDisposedException)
            {
            }            
        }

        /// <summary>
        /// Maps tab bar messages to view changes: the HideTabBarWith types show the action button
        /// with matching text and the ShowTabBarWith types hide it, neither changing the bar's own
        /// visibility; HideTabBar and ShowTabBar set the bar's visibility directly; other types do
        /// nothing.
        /// </summary>
        private void OnTabBarMessageRecieved(TabBarMessage msg)
        {
            try
            {
               switch (msg.Type)
                {
                    case TabBarMessageType.HideTabBarWithDone:
                    case TabBarMessageType.HideTabBarWithCancel:
                    case TabBarMessageType.HideTabBarWithSubmit:
                        ShowButtonView(msg.Type);
                        break;

                    case TabBarMessageType.ShowTabBarWithDone:
                    case TabBarMessageType.ShowTabBarWithCancel:
                    case TabBarMessageType.ShowTabBarWithSubmit:
                        HideButtonView(msg.Type);
                        break;

                    // HideButtonBar only hides the overlay; its text is left as it was.
                    case TabBarMessageType.HideButtonBar:
                        HideButtonView(msg.Type);
                        break;

                    case TabBarMessageType.DisableButton:
                        // Enabling and disabling touch only the button; ShowButtonView enables it
                        // again whenever it is shown.
                        this.buttonOverlay.Enabled = false;
                        break;

                    case TabBarMessageType.EnableButton:
                        this.buttonOverlay.Enabled = true;
                        break;

                    default:
                        if (weakBottomNav.TryGetTarget(out Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView))
                        {
                            // These set the view directly and do not update the
                            // IsBottomTabBarVisible property on any page.
                            if (msg.Type == TabBarMessageType.HideTabBar)
                            {
                                bottomNavigationView.Visibility = ViewStates.Gone;
                            }
                            else if (msg.Type == TabBarMessageType.ShowTabBar)
                            {
                                bottomNavigationView.Visibility = ViewStates.Visible;
                            }
                        }

                        break;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ShowButtonView(TabBarMessageType messageType)
        {
            this.buttonOverlay.Text = GetButtonText(messageType);
            // The content description is "btn" plus the text without spaces, e.g. a text of "Save
            // Now" becomes "btnSaveNow".
            this.buttonOverlay.ContentDescription = "btn" + this.buttonOverlay.Text.Replace(" ", String.Empty);
            this.buttonOverlay.Visibility = ViewStates.Visible;
            // Showing always re-enables the button, undoing an earlier DisableButton.
            this.buttonOverlay.Enabled = true;


        }

        private void HideButtonView(TabBarMessageType messageType)
        {
            // The message type is not used; hiding leaves the text and enabled state as they were.
            this.buttonOverlay.Visibility = ViewStates.Gone;
        }

        private void PublishDoneMessage()
        {
            AppIoC.Resolve<IEventHub>().Publish(new TabBarMessage(TabBarMessageType.DoneButtonPressed));
        }

        private string GetButtonText(TabBarMessageType messageType)
        {
            // Done is the default, so any type outside the Cancel and Submit pairs gets the Done
            // text.
            string buttonText = StringResources.DoneString;

            if (messageType == TabBarMessageType.HideTabBarWithCancel || messageType == TabBarMessageType.ShowTabBarWithCancel)
            {
                buttonText = StringResources.CancelString;
            }

            if (messageType == TabBarMessageType.HideTabBarWithSubmit || messageType == TabBarMessageType.ShowTabBarWithSubmit)
            {
                buttonText = StringResources.SubmitString;
            }

            return buttonText;
        }

        /// <summary>
        /// Changes the home tab's icon to match the selected vehicle: the vehicle's tab icon file
        /// name becomes a drawable lookup, and the garage navigation page gets the same name as a
        /// png so the Forms side shows the same icon.
        /// </summary>
        private void SetGarageIcon(Portable.Models.Vehicle vehicle)
        {
            if (vehicle == null)
                return;

            Google.Android.Material.Navigation.NavigationBarMenu menu = null;
            if(this.weakBottomNav.TryGetTarget(out var nav))
            {
                menu = nav.Menu as Google.Android.Material.Navigation.NavigationBarMenu;
            }

            // Only runs when the bar shows at least five items.
            if (menu == null || menu.VisibleItems.Count < 5)
                return;

            var tabTitle = StringResources.HomeTabTitle;
            var featureService = AppIoC.Resolve<IFeatureService>();
            // The home tab is found by a case-insensitive match between its title and
            // HomeTabTitle.
            var tab = menu.VisibleItems.FirstOrDefault(i => i.Title.ToLower() == tabTitle.ToLower());
            if (tab == null)
                return;

            string iconFileName = null;
            int id = 0;
            try
            {
                // Drawable resource names are lower case with no extension, e.g. a path ending in
                // "Car_Blue.png" is looked up as "car_blue".
                iconFileName = System.IO.Path.GetFileNameWithoutExtension(vehicle.GetTabIcon());
                id = this.Resources.GetIdentifier(iconFileName.ToLower(), "drawable", this.Context.PackageName);
            }
            catch
            {
            }

            // GetIdentifier returns 0 when no drawable matches; an exception above also leaves id
            // at 0, and either way the icon stays as it was.
            if (id == 0)
            {
                return;
            }

            tab.SetIcon(id);

            if (this.Element != null && this.Element.Children.Count > 3)
            {
                var page = this.Element.Children
                    .OfType<NavigationPage>().FirstOrDefault(c => c.RootPage.GetType() == typeof(GarageHomePage));
                if (page != null)
                {
                    // Uses the original-case file name with a png extension, e.g. "Car_Blue.png",
                    // not the lower-case resource name.
                    page.IconImageSource = $"{iconFileName}.png";
                }
            }
        }
    }
}
