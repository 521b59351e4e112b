/*
 * Drives in-app help tutorials grouped by Category, in the order set once by DynamicTutorialOrder.
 * Viewed state is held as a list of tutorial ids in memory and persisted as ViewedTutorials
 * through IConfigurationService. Within a category, the current tutorial is the first one not
 * viewed. Next and previous walk the sorted list, mark tutorials viewed or unviewed, and set
 * HasPrevious and HasNext. Navigation publishes ShowHelpTutorialMessage on the event hub, and
 * dismissal publishes DismissTutorialMessage. Each method that reads state first calls GetViewed,
 * which loads the ids once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public class DynamicTutorialService : IDynamicTutorialService
    {
        private IConfigurationService configService;
        private List<DynamicTutorial> tutorials = new List<DynamicTutorial>();
        /// <summary>
        /// Stays null until GetViewed first loads it from configuration; after that it is the one
        /// list every change edits and saves.
        /// </summary>
        private List<int> viewedIDs;
        private IDynamicTutorials tutorialsData;
        private IEventHub eventHub;
        private bool showDebugInfo = false;

        public DynamicTutorialService(IConfigurationService configService, IDynamicTutorials tutorialsData, Common.Events.IEventHub eventHub)
        {
            this.configService = configService;
            this.tutorialsData = tutorialsData;
            // Seeding reads only tutorialsData, so it can run before eventHub is assigned.
            this.SeedTutorials();
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Returns null when the category has no tutorials or all of them are viewed.
        /// </summary>
        public async Task<DynamicTutorial> GetCurrentTutorial(string category)
        {
            await this.GetViewed();

            // string.Equals(string) is an ordinal, case-sensitive match.
            List<DynamicTutorial> filteredTutorials = this.tutorials.Where(t => t.Category.Equals(category)).ToList();

            DynamicTutorial foundTutorial = null;

            foreach (DynamicTutorial t in filteredTutorials)
            {
                if (!t.HasBeenViewed)
                {
                    foundTutorial = t;
                    this.SetPreviousNext(filteredTutorials, foundTutorial);
                    break;
                }
            }

            return foundTutorial;
        }

        public async Task<DynamicTutorial> ShowNextTutorial(DynamicTutorial currentTutorial, bool sendMessage = true)
        {
            await this.GetViewed();
            // The current tutorial is marked viewed before moving on, so GetCurrentTutorial will
            // no longer return it.
            await this.SetViewed(currentTutorial);

            DynamicTutorial foundTutorial = null;

            List<DynamicTutorial> filteredTutorials = this.tutorials.Where(t => t.Category.Equals(currentTutorial.Category)).ToList();

            // When the current tutorial is last in its category, foundTutorial stays null, and the
            // published message carries null.
            if (currentTutorial.Id != filteredTutorials.Last().Id)
            {
                int index = filteredTutorials.IndexOf(currentTutorial);

                foundTutorial = filteredTutorials[index + 1];

                // A skip-flagged tutorial is marked viewed and passed over by recursion. The
                // recursive call uses the default sendMessage of true, so it publishes the next
                // tutorial itself, and this call returns null. For A, B (skip), C, moving next
                // from A marks A and B viewed, publishes C, and returns null.
                if (foundTutorial.ShouldSkipWhenNotAtBeginning)
                {
                    await this.SetViewed(foundTutorial);
                    await this.ShowNextTutorial(foundTutorial);
                    return null;
                }
                
                this.SetPreviousNext(filteredTutorials, foundTutorial);
            }

            if (sendMessage)
            {
                this.eventHub.Publish(new ShowHelpTutorialMessage(foundTutorial, false));
            }

            return foundTutorial;
        }

        public async Task<DynamicTutorial> ShowPreviousTutorial(DynamicTutorial currentTutorial, bool sendMessage = true)
        {
            await this.GetViewed();

            DynamicTutorial foundTutorial = null;

            List<DynamicTutorial> filteredTutorials = this.tutorials.Where(t => t.Category.Equals(currentTutorial.Category)).ToList();

            // Moving back from the first tutorial finds nothing and publishes null, with the
            // previous flag set.
            if (currentTutorial.Id != filteredTutorials.First().Id)
            {
                int index = filteredTutorials.IndexOf(currentTutorial);
                
                foundTutorial = filteredTutorials[index - 1];

                // Same skip rule as moving forward, walking backwards; the skipped tutorial is
                // still marked viewed.
                if (foundTutorial.ShouldSkipWhenNotAtBeginning)
                {
                    await this.SetViewed(foundTutorial);
                    await this.ShowPreviousTutorial(foundTutorial);
                    return null;
                }
                
                // Stepping back un-marks the target, so it becomes the current tutorial of its
                // category again.
                await this.ResetViewed(foundTutorial);
                this.SetPreviousNext(filteredTutorials, foundTutorial);
            }

            if (sendMessage)
            {
                this.eventHub.Publish(new ShowHelpTutorialMessage(foundTutorial, true));
            }

            return foundTutorial;
        }

        public void DismissCurrentTutorial(string controlName)
        {
            this.eventHub.Publish(new DismissTutorialMessage(controlName));
        }

        public async Task MarkAllTutorialsInCategoryAsViewed(string category)
        {
            await this.GetViewed();

            foreach (DynamicTutorial t in this.tutorials.Where(t => t.Category.Equals(category)).ToList())
            {
                t.HasBeenViewed = true;

                // The check avoids duplicate ids when some tutorials in the category were already
                // viewed.
                if (!this.viewedIDs.Contains(t.Id))
                {
                    this.viewedIDs.Add(t.Id);
                }
            }

            await this.SaveViewed();
        }

        public async Task ResetAllTutorials(bool sendMessage = true)
        {
            // Open tutorials are dismissed once per distinct control name before the state is
            // cleared.
            foreach (string c in this.tutorials.Select(t => t.ControlName).Distinct())
            {
                this.DismissCurrentTutorial(c);
            }

            // A new empty list replaces the loaded one, so later GetViewed calls do not reload
            // from configuration.
            this.viewedIDs = new List<int>();
            foreach (DynamicTutorial t in this.tutorials)
            {
                t.HasBeenViewed = false;
            }

            await this.SaveViewed();

            IEnumerable<string> categories = this.tutorials.Select(t => t.Category).Distinct();
            foreach (string c in categories)
            {
                // With everything unviewed, this returns the first tutorial in each category, or
                // null for an empty one.
                DynamicTutorial current = await this.GetCurrentTutorial(c);
                if (sendMessage)
                {
                    this.eventHub.Publish(new ShowHelpTutorialMessage(current, false));
                }
            }
        }

        public async Task SetViewed(DynamicTutorial tutorial)
        {
            await this.GetViewed();

            this.viewedIDs.Add(tutorial.Id);
            tutorial.HasBeenViewed = true;

            // The configuration's list is set to the in-memory list before it is saved.
            this.configService.CurrentConfiguration.ViewedTutorials = this.viewedIDs;

            await this.SaveViewed();
        }

        /// <summary>
        /// Flags are only ever set to true here, never cleared.
        /// </summary>
        private void SetPreviousNext(List<DynamicTutorial> filteredTutorials, DynamicTutorial foundTutorial)
        {
            if (foundTutorial.Id != filteredTutorials.First().Id)
            {
                foundTutorial.HasPrevious = true;
            }

            if (foundTutorial.Id != filteredTutorials.Last().Id)
            {
                foundTutorial.HasNext = true;
            }
        }

        private async Task ResetViewed(DynamicTutorial tutorial)
        {
            this.viewedIDs.Remove(tutorial.Id);
            tutorial.HasBeenViewed = false;

            this.configService.CurrentConfiguration.ViewedTutorials = this.viewedIDs;
            
            await this.SaveViewed();
        }

        private Task SaveViewed()
        {
            // The change is handed to ApplyChanges synchronously, and a completed task is
            // returned.
            this.configService.ApplyChanges(config =>
            {
                config.ViewedTutorials = this.viewedIDs;               
            });

            return Task.CompletedTask;
        }

        private async Task GetViewed()
        {
            // Task.Delay(0) is already complete, so the rest of the method runs synchronously.
            await Task.Delay(0);

            // Loads only on first use; after that, changes made to the configuration elsewhere are
            // not picked up.
            if (this.viewedIDs == null)
            {
                this.viewedIDs = this.configService.CurrentConfiguration.ViewedTutorials;
                if (this.viewedIDs == null)
                {
                    this.viewedIDs = new List<int>();
                }

                //the model is only storing what has been viewed, we need to explicitly mark it
                foreach (DynamicTutorial t in this.tutorials)
                {
                    if (this.viewedIDs.Contains(t.Id))
                    {
                        t.HasBeenViewed = true;
                    }
                }
            }
        }

        /// <summary>
        /// The sort happens once, at construction, and defines the first, last, next and previous
        /// tutorial in every category.
        /// </summary>
        private void SeedTutorials()
        {
            this.tutorials = this.tutorialsData.GetTutorials();

            IComparer<DynamicTutorial> orderComparer = new DynamicTutorialOrder();

            this.tutorials.Sort(orderComparer);
        }
    }
}
