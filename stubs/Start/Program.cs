// Stands in for the phone platform (Forms.Init and a platform head): switching the phone on and
// starting the app. Starts the portal API stand-in, runs the app's real start on the platform
// stand-in (App, the splash screen and its initialisation, the Shell with its tabs), and prints
// what the Home screen then shows.
using System;
using System.Linq;
using System.Text;
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using Architect.MobileApp.Views.Shared;
using PhonePlatform;
using Xamarin.Forms;

using (PortalApiServer server = await PortalApiServer.StartAsync())
using (var phone = new Phone())
{
    Console.WriteLine("API стенд: " + server.Address);
    await phone.StartApp();
    HomePage home = await phone.WaitForScreen<HomePage>(TimeSpan.FromSeconds(60));
    var viewModel = (HomeViewModel)home.BindingContext;
    await phone.WaitUntil(() => viewModel.DailyBlocks.Any() && !viewModel.IsRefreshingDailyBlocks, TimeSpan.FromSeconds(60));

    string screen = await phone.Run(() =>
    {
        var text = new StringBuilder();
        text.AppendLine($"Экран: {nameof(HomePage)}, вкладок: {((Shell)phone.App.MainPage).CurrentItem.Items.Count}");
        text.AppendLine(((Label)Shell.GetTitleView(home)).Text);
        // The daily list is the first list on the page. A row shows a block's name and today's
        // count; a block with children shows its children's rows, printed under its name.
        CollectionView daily = phone.Find<CollectionView>(home);
        text.AppendLine("СЕГОДНЯ:");
        foreach (View row in phone.Rows(daily))
        {
            var block = (ExtensionBlock)row.BindingContext;
            if (block.IsHasChildren)
            {
                text.AppendLine($"  {block.Block.ShortName}: {block.DocumentsCount}");
            }
            foreach (BlockElementWithStat shown in phone.Descendants(row).OfType<BlockElementWithStat>())
            {
                text.AppendLine((block.IsHasChildren ? "      " : "  ") + string.Join(": ", phone.Texts(shown)));
            }
        }
        return text.ToString();
    });
    Console.Write(screen);
    return phone.Crashes.Count == 0 ? 0 : 1;
}
