/*
 * Runs the overlay for one step of an in-app tutorial and turns its buttons into calls on the
 * tutorial service. OnNavigatedTo receives the DynamicTutorial, logs an analytics event that it
 * was shown, and subscribes to dismiss messages from the event hub. The button texts and arrow
 * visibility are computed from that tutorial and from IsAboveTarget in the base class. Back and
 * Next ask the service to show the adjacent tutorial. On the first or last step the same buttons
 * instead mark every tutorial in the category as viewed, and the overlay always closes afterwards.
 * A matching dismiss message closes the overlay and marks only this tutorial as viewed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class DynamicTutorialViewModel : ViewModelOverlayBase
    {
        readonly IDynamicTutorialService tutorialService;

        readonly IEventHub eventHub;

        DynamicTutorial tutorial;

        public DynamicTutorialViewModel(IDynamicTutorialService tutorialService, IEventHub eventHub)
        {
            this.tutorialService = tutorialService;
            this.eventHub = eventHub;

            // IsAboveTarget lives in the base class, so both arrow flags are recomputed here
            // whenever it changes; without this the arrows would not switch sides when the overlay
            // moves.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsAboveTarget))
                {
                    RaisePropertyChanged(nameof(IsTopArrowVisible));
                    RaisePropertyChanged(nameof(IsBottomArrowVisible));
                }
            };
        }

        public DynamicTutorial Tutorial
        {
            get
            {
                return tutorial;
            }
            set
            {
                if (Equals(tutorial, value))
                {
                    return;
                }

                tutorial = value;
                // The values that depend on the tutorial are announced before Tutorial itself, so
                // views refresh button texts and arrows for the new step.
                RaisePropertyChanged(nameof(LeftButtonText));
                RaisePropertyChanged(nameof(RightButtonText));
                RaisePropertyChanged(nameof(IsBottomArrowVisible));
                RaisePropertyChanged(nameof(IsTopArrowVisible));
                RaisePropertyChanged(nameof(Tutorial));
            }
        }

        /// <summary>
        /// This is a hack to allow the arrows to line up nicely with the controls they are
        /// supposed to be referencing. Ideally, we would use some kind of "Anchor" property,
        /// but at the time of this commit, there does not seem to be a good way to create
        /// such a property, so instead, the virtual offset property has been overridden.
        /// </summary>
        public override double TargetOffsetX => Math.Max(0, base.TargetOffsetX - 16);

        /// <summary>
        /// Reads Tutorial directly, so it must only be evaluated after OnNavigatedTo has set a
        /// tutorial. With no previous step, the left button acts as Done.
        /// </summary>
        public string LeftButtonText => Tutorial.HasPrevious ? StringResources.TutorialBack : StringResources.TutorialDone;

        public string RightButtonText => Tutorial.HasNext ? StringResources.TutorialNext : StringResources.TutorialDone;

        /// <summary>
        /// The bottom arrow is shown when the overlay sits above its target and the top arrow when
        /// it sits below. Both stay hidden if the tutorial turns its arrow off.
        /// </summary>
        public bool IsBottomArrowVisible => IsAboveTarget && Tutorial.IsArrowVisible;

        public bool IsTopArrowVisible => !IsAboveTarget && Tutorial.IsArrowVisible;

        public CommandEx CloseCommand
        {
            get
            {
                // A new command is built on each read. It marks the whole category as viewed
                // before closing, so no later steps of this category appear again. It then tags
                // the close with the tutorial title.
                return new CommandEx(async () =>
                {
                    await tutorialService.MarkAllTutorialsInCategoryAsViewed(Tutorial.Category);
                    Close();
                    Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Title", Tutorial.Title },
                    };
                    App.Localytics.TagEvent(AnalyticsEventTags.Tutorial.TapCloseButton, properties);
                });
            }
        }

        public CommandEx LeftButtonCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // Going back shows the previous step and then closes this overlay; the shown
                    // code expects the service to open a new overlay for that step.
                    if (Tutorial.HasPrevious)
                    {
                        // Note that any tutorials we have passed over by hitting the "Back" button will NOT be viewed
                        await tutorialService.ShowPreviousTutorial(Tutorial, false);
                    }
                    else
                    {
                        // On the first step the left button reads Done, so it finishes the
                        // category the same way the close button does, but without an analytics
                        // event.
                        await tutorialService.MarkAllTutorialsInCategoryAsViewed(Tutorial.Category);
                    }
                    Close();
                });
            }
        }

        public CommandEx RightButtonCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // Mirrors the left button: with a next step the service shows it, and on the
                    // last step the category is marked as viewed.
                    if (Tutorial.HasNext)
                    {
                        // Note that any tutorials we have passed over by hitting the "Next" button will NOT be viewed
                        await tutorialService.ShowNextTutorial(Tutorial, false);
                    }
                    else
                    {
                        await tutorialService.MarkAllTutorialsInCategoryAsViewed(Tutorial.Category);
                    }
                    Close();
                });
            }
        }
        public override async Task OnNavigatedTo(object parameter)
        {
            // The parameter must be a DynamicTutorial; any other type makes the cast throw.
            // Tutorial.Title is read further down, so a null parameter fails there.
            Tutorial = (DynamicTutorial)parameter;

            // A dismiss message only acts when it names this tutorial's control. The overlay
            // closes first, and then only this single tutorial is marked as viewed, not its
            // category.
            eventHub.Subscribe<DismissTutorialMessage>(async msg =>
            {
                if (Tutorial.ControlName == msg.ControlName)
                {
                    Close();
                    await tutorialService.SetViewed(Tutorial);
                    Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Title", Tutorial.Title },
                    };
                    App.Localytics.TagEvent(AnalyticsEventTags.Tutorial.TutorialDismissedByUserInteraction, properties);
                }
            });

            Dictionary<string, string> props = new Dictionary<string, string>
            {
                { "Title", Tutorial.Title },
            };
            App.Localytics.TagEvent(AnalyticsEventTags.Tutorial.TutorialShownToUser, props);
            // Yields a completed task so the method stays async with no other awaited work.
            await Task.Delay(0);
        }
    }
}
