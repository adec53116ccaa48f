/*
 * Once attached to a region, the behavior watches the region's view collection. When views are
 * removed, each view's data context is disposed first, then the view itself. Added, moved,
 * replaced or reset views are left alone.
 */
using System;
using System.Collections.Specialized;
using Avalonia.Controls;
using Prism.Regions;

namespace Zaltaria.Prodigi.ProdigiCommon.Prism.Behaviors
{
    /// <summary>
    /// Disposes a view and its view model when the view leaves its region.
    /// </summary>
    public sealed class DisposeClosedViewsBehavior : RegionBehavior
    {
        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += OnViewsChanged;
        }

        private static void OnViewsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals carry views that have left the region; OldItems can be null, and then
            // there is nothing to dispose.
            if (e.Action != NotifyCollectionChangedAction.Remove || e.OldItems is null)
            {
                return;
            }

            foreach (object view in e.OldItems)
            {
                ((view as Control)?.DataContext as IDisposable)?.Dispose();
                (view as IDisposable)?.Dispose();
            }
        }
    }
}
