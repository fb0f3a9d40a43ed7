/*
 * A toolbar item that is shown by being in its ContentPage's ToolbarItems list and hidden by being
 * taken out of it, with Position setting the order of such items. A change to IsVisible or
 * Position edits that page list in place. A visibility change first adds or removes the item, then
 * every hidden item of this kind is dropped and the rest are reordered. The constructor applies
 * the visibility again after a short delay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanteRex.UserControls
{
	public class HideableToolbarItem : ToolbarItem
	{
		/// <summary>
		/// Defaults to false, so an item is taken off its page unless it is bound or set to true.
		/// </summary>
		public static BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool),
			typeof(HideableToolbarItem), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnIsVisibleChanged);

		public static BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int),
			typeof(HideableToolbarItem), defaultValue: 0, defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnPositionChanged);

		public HideableToolbarItem()
		{
			InitVisibility();
		}

		/// <summary>
		/// Before the item has a parent the callbacks edit a throwaway list, so this re-run after
		/// 100 ms applies the current IsVisible to whatever page list exists by then.
		/// </summary>
		private async void InitVisibility()
		{
			await Task.Delay(100);
			OnIsVisibleChanged(this, false, IsVisible);
		}

		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);
			set => SetValue(IsVisibleProperty, value);
		}

		public int Position
		{
			get => (int)GetValue(PositionProperty);
			set => SetValue(PositionProperty, value);
		}

		/// <summary>
		/// An item with no page yet gets a list of its own, which no page shares.
		/// </summary>
		private static IList<ToolbarItem> GetAllToolbarItems(HideableToolbarItem item)
		{
			if (item?.Parent == null)
				return new List<ToolbarItem>();

			// The page's own ToolbarItems list is returned, so callers change the page directly; a
			// parent that is not a ContentPage gets a fresh list.
			return ((item.Parent as ContentPage))?.ToolbarItems ?? new List<ToolbarItem>();
		}

		private static void SortAllToolbarItems(IList<ToolbarItem> items)
		{
			// Stepping i back after RemoveAt keeps the element that slid into slot i from being
			// skipped.
			for (var i = 0; i < items.Count; i++)
				if (items[i] is HideableToolbarItem item && !item.IsVisible)
					items.RemoveAt(i--);

			// Each item is moved once, in the order they stood, so none is skipped when another
			// moves past it.
			foreach (var item in items.OfType<HideableToolbarItem>().ToList())
				{
					items.Remove(item);
					var added = false;
					// Inserting before the first item of this kind with a lower Position gives
					// descending order, and other toolbar items are passed over; for example,
					// positions 1 then 3 end up as [3, 1].
					for (var j = 0; j < items.Count; j++)
					{
						var iterItem = items[j] as HideableToolbarItem;
						if (iterItem?.Position < item.Position)
						{
							items.Insert(j, item);
							added = true;
							break;
						}
					}

					if (!added) items.Add(item);
				}
		}

		private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var isVisible = (bool)newvalue;

			var item = bindable as HideableToolbarItem;
			var items = GetAllToolbarItems(item);
			// The Contains checks keep the item from being added twice or removed when absent.
			if (isVisible && !items.Contains(item))
				items.Add(item);
			else if (!isVisible && items.Contains(item)) items.Remove(item);

			SortAllToolbarItems(items);
		}

		private static void OnPositionChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var item = bindable as HideableToolbarItem;
			var items = GetAllToolbarItems(item);
			SortAllToolbarItems(items);
		}
	}
}
