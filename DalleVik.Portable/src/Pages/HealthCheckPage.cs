/*
 * Builds a one-section form table whose rows all bind into a DoHealthCheckCommand on the page's
 * binding context: a cell that runs the command, a spinner that runs while its Execution is not
 * completed, a cell showing the execution's error message, and cells generated for the HealthCheck
 * type under the execution's Result path.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Pages
{
    public class HealthCheckPage : ContentPage
    {
        public HealthCheckPage()
        {
            var table = new TableSection();
            var btn = new TextCell { Text = "Do Health Check" };
            btn.SetBinding(TextCell.CommandProperty, "DoHealthCheckCommand");
            table.Add(btn);
            var spin = new ActivityIndicator();
            spin.SetBinding(ActivityIndicator.IsRunningProperty, "DoHealthCheckCommand.Execution.IsNotCompleted");
            var cell = new ViewCell { View = spin };
            table.Add(cell);
            var msg = new TextCell();
            msg.SetBinding(TextCell.TextProperty, "DoHealthCheckCommand.Execution.ErrorMessage");
            table.Add(msg);
            List<TextCell> listcells = TypeToUI.GetListTextCell<HealthCheck>("DoHealthCheckCommand.Execution.Result.");
            table.Add(listcells);
            Content = new TableView
            {
                Intent = TableIntent.Form,
                Root = new TableRoot()
                {
                    table
                }
            };
        }
    }
}
