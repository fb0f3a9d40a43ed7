/*
 * Shows a document's indexes in a modal as a key/value table built in code. The constructor hands
 * DrawIndexesTable to the view model. SizeChanged invokes it again whenever the device orientation
 * changes. Each draw removes the previous table and builds a fresh three-column grid from the
 * document, system and email indexes, skipping blank values, then puts it in a ScrollView in row 2
 * of GridIndexes. UpdateGrid writes into the _grid and _rows that DrawIndexesTable has just
 * created and reset.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using Xamarin.Forms;

namespace LanteRex.Views
{
	public partial class DocumentIndexesModal : GenericBaseContentPage<DocumentIndexesViewModel>
	{
		private readonly IPlatformService _platformService;
		private readonly DocumentIndexesRequest _documentIndexesRequest;

		/// <summary>
		/// Next free grid row. UpdateGrid advances it once per index and once per separator.
		/// </summary>
		private int _rows;
		private Grid _grid;
		private ScrollView _scrollView;
		private double _gridColumnWidth;
		/// <summary>
		/// Last orientation drawn. It starts as the enum's default value.
		/// </summary>
		private DeviceDisplayOrientation _currentOrientation;

		private enum IndexTableColumns
		{
			Key,
			Value
		}

		public DocumentIndexesModal()
		{
			InitializeComponent();
			_platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
			ViewModel.DrawIndexesTable = DrawIndexesTable;
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so ViewModel and the draw delegate exist
		/// before request data is copied.
		/// </summary>
		public DocumentIndexesModal(DocumentIndexesRequest request) : this()
		{
			_documentIndexesRequest = request;

			ViewModel.Icon = _documentIndexesRequest.CurrentDocument.Icon;
			ViewModel.CurrentDocument = _documentIndexesRequest.CurrentDocument;
			var fullFileName = _documentIndexesRequest.CurrentDocument.NameRow;
			// Names of 74 characters or more are cut to 72 plus "...". For example, an
			// 80-character name becomes 75 characters, while a 73-character name is kept whole.
			ViewModel.DocumentNameForIndexInfo = fullFileName.Length >= 74 ? fullFileName.Substring(0, 72) + "..." : fullFileName;
			ViewModel.ShowHideCustomView = _documentIndexesRequest.ShowCustomControl;
		}

		private void DocumentIndexesModal_SizeChanged(object sender, EventArgs e)
		{
			var displayOrientation = _platformService.GetCurrentDisplayOrientation();

			// Only an orientation change redraws; other size events are ignored.
			if (_currentOrientation == displayOrientation)
				return;

			_currentOrientation = displayOrientation;

			ViewModel.DrawIndexesTable.Invoke();
		}

		/// <summary>
		/// Keys are end-aligned toward the gap column and values start-aligned. Each has its own
		/// text colour, and both get a 5-unit bottom margin.
		/// </summary>
		private Label GetLabel(string value, IndexTableColumns column)
		{
			var isLabelKey = column == IndexTableColumns.Key;

			return new Label
			{
				Text = value,
				HorizontalTextAlignment = isLabelKey ? TextAlignment.End : TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = isLabelKey ? Color.FromHex("bcbdc0") : Color.FromHex("101c31"),
				Margin = new Thickness(0, 0, 0, 5)
			};
		}

		private BoxView GetSeparator()
		{
			return new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0),
				BackgroundColor = Color.FromHex("bcbdc0")
			};
		}

		private void UpdateGrid(System.Collections.Generic.IEnumerable<DataItem> indexes)
		{
			foreach (var index in indexes)
			{
				// Each index gets an auto-height row, with the key in column 0 and the value in
				// column 2. Column 1 is the 6-unit gap.
				_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				_grid.Children.Add(GetLabel(index.Key, IndexTableColumns.Key), 0, _rows);
				_grid.Children.Add(GetLabel(index.Value, IndexTableColumns.Value), 2, _rows);

				_rows++;
			}

			// Each group ends with an 8-unit row holding a separator that spans all three columns.
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });

			var separator = GetSeparator();

			_grid.Children.Add(separator, 0, _rows);
			Grid.SetColumnSpan(separator, 3);

			_rows++;
		}

		private async Task<Result> DrawIndexesTable()
		{
			try
			{
				// The first three children of GridIndexes are treated as fixed page content. A
				// fourth child is the table from an earlier draw, so it is removed before
				// rebuilding.
				if (GridIndexes.Children.Count > 3)
				{
					GridIndexes.Children.RemoveAt(3);
					GridIndexes.ForceLayout();
				}

				// Without a request the ?. chain gives null and the group is skipped.
				var documentIndexes = _documentIndexesRequest
					?.DocumentIndexes
					.Where(d => !string.IsNullOrWhiteSpace(d.Value))
					.ToList();

				// Usable width is split into sevenths: keys get two and values five. For example,
				// width 370 with padding 10 on each side gives 50, so the columns are 100, 6 and
				// 250.
				_gridColumnWidth = (GridIndexes.Width - (GridIndexes.Padding.Left + GridIndexes.Padding.Right)) / 7;
				if (_gridColumnWidth < 1)
				{
					// Before layout the width can give a value under 1. In that case the method
					// waits 250 ms and invokes the draw again before continuing.
					await Task.Delay(250);
					await ViewModel.DrawIndexesTable.Invoke();
				}
				_grid = new Grid { Margin = new Thickness(0, 20, 0, 10), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
				_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_gridColumnWidth * 2, GridUnitType.Absolute) });
				_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Absolute) });
				_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_gridColumnWidth * 5, GridUnitType.Absolute) });

				_rows = 0;

				if (documentIndexes != null && documentIndexes.Any())
					UpdateGrid(documentIndexes);

				var systemIndexes = _documentIndexesRequest?.SystemIndexes.Where(d => !string.IsNullOrWhiteSpace(d.Value)).ToList();
				if (systemIndexes != null && systemIndexes.Any())
					UpdateGrid(systemIndexes);

				var emailIndexes = _documentIndexesRequest?.EmailIndexes.Where(d => !string.IsNullOrWhiteSpace(d.Value)).ToList();
				if (emailIndexes != null && emailIndexes.Any())
					UpdateGrid(emailIndexes);

				_scrollView = new ScrollView
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalScrollBarVisibility = ScrollBarVisibility.Default,
					Content = _grid
				};

				_scrollView.Content = _grid;

				// The scroll view is added at column 0, row 2 only when no table child is present.
				if (GridIndexes.Children.Count == 3)
					GridIndexes.Children.Add(_scrollView, 0, 2);

				GridIndexes.ForceLayout();

				await Task.Delay(10);

				return PredefinedResults.Ok;
			}
			catch
			{
				// Any exception while drawing is returned as FailedToConnect instead of
				// propagating.
				return PredefinedResults.FailedToConnect;
			}
		}
	}
}
