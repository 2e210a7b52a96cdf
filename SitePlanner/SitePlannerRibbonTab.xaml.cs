/*
 * Drives a ribbon tab with a building search box and a popup list of buildings, keeping the UI in
 * step with the view model. When the DataContext changes, it moves its handlers from the old view
 * model and its viewport view model to the new ones. While no building is selected and the popup
 * is closed, the box shows a placeholder: italic font and the localized empty-search text. Focus
 * and key events open and close the popup through IsBuildingSearchPopupOpen. A click on a list
 * item, or Return, selects a building through SelectBuilding.
 */
using Fluent;
using SIMULTAN;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace SitePlanner
{
    /// <summary>
    /// Interaction logic for SitePlannerRibbonTab.xaml
    /// </summary>
    public partial class SitePlannerRibbonTab : RibbonTabItem
    {
        private SitePlannerVM VM => this.DataContext as SitePlannerVM;

        public SitePlannerRibbonTab()
        {
            InitializeComponent();

            this.Loaded += SitePlannerRibbonTab_Loaded;
            
            // Handlers are moved from the old view model to the new one, so events from a replaced
            // view model no longer reach this tab. The placeholder is applied at once if nothing
            // is selected.
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is SitePlannerVM oldVM)
                {
                    oldVM.PropertyChanged -= VM_PropertyChanged;
                    oldVM.ViewportVM.PropertyChanged -= ViewportVM_PropertyChanged;
                }
                if (VM != null)
                {
                    VM.PropertyChanged += VM_PropertyChanged;
                    VM.ViewportVM.PropertyChanged += ViewportVM_PropertyChanged;
                    if (VM.ViewportVM.SelectedBuilding == null)
                    {
                        PART_BuildingSearchBox.FontStyle = FontStyles.Italic;
                        VM.BuildingSearchText = SIMULTAN.Lang.SP_SEARCHBOX_EMPTY;
                    }
                }
            };
        }

        private void ViewportVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A cleared selection restores the placeholder; a new selection only resets the font,
            // leaving the text as it is.
            if (e.PropertyName == nameof(VM.ViewportVM.SelectedBuilding))
            {
                if (VM.ViewportVM.SelectedBuilding == null)
                {
                    PART_BuildingSearchBox.FontStyle = FontStyles.Italic;
                    VM.BuildingSearchText = SIMULTAN.Lang.SP_SEARCHBOX_EMPTY;
                }
                else
                {
                    PART_BuildingSearchBox.FontStyle = FontStyles.Normal;
                }
            }
        }

        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VM.IsBuildingSearchPopupOpen))
            {
                // When the popup opens with no selection, the placeholder is cleared so typing
                // starts in an empty box; when it closes, the placeholder is restored.
                if (VM.IsBuildingSearchPopupOpen == true) //Open
                {
                    if (VM.ViewportVM.SelectedBuilding == null)
                    {
                        PART_BuildingSearchBox.FontStyle = FontStyles.Normal;
                        VM.BuildingSearchText = string.Empty;
                    }
                }
                else
                {
                    if (VM.ViewportVM.SelectedBuilding == null)
                    {
                        PART_BuildingSearchBox.FontStyle = FontStyles.Italic;
                        VM.BuildingSearchText = SIMULTAN.Lang.SP_SEARCHBOX_EMPTY;
                    }
                }
            }
        }
        private void SitePlannerRibbonTab_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup is positioned relative to the search box.
            PART_BuildingSearchPopup.PlacementTarget = PART_BuildingSearchBox;
        }

        private void PART_BuildingSearchPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var buildingVM = (sender as Border).DataContext as SitePlannerBuildingVM; // Hack: Take the upper-most Border, which holds the data context from the list-item
            VM.SelectBuilding(buildingVM);

            VM.IsBuildingSearchPopupOpen = false;
        }

        private void BuildingSearchBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            VM.IsBuildingSearchPopupOpen = true;
        }

        private void BuildingSearchBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            VM.IsBuildingSearchPopupOpen = false;
            // After focus leaves, the box shows the selected building's name. First throws if no
            // building VM has IsSelected set, so SelectedBuilding and the IsSelected flags must
            // agree.
            if (VM.ViewportVM.SelectedBuilding != null)
                VM.BuildingSearchText = VM.SitePlannerBuildingVMs.First(x => x.IsSelected).Name;
        }

        private void BuildingSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release opens the popup. For Escape and Return, the focus clearing below
            // then closes it again through LostKeyboardFocus.
            VM.IsBuildingSearchPopupOpen = true;
            if (e.Key == Key.Return)
            {
                // Return picks the first item of the filtered view: with matches A then B in view
                // order, A is selected; an empty view selects nothing.
                var collectionView = (ListCollectionView)VM.BuildingCollectionView;
                if (!collectionView.IsEmpty)
                {
                    var firstItem = (SitePlannerBuildingVM)collectionView.GetItemAt(0);
                    VM.SelectBuilding(firstItem);
                }
            }

            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                // Both logical focus in the box's scope and keyboard focus are cleared, so the box
                // really loses focus and its LostKeyboardFocus handler runs.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(PART_BuildingSearchBox), null);
                Keyboard.ClearFocus();
            }
        }

        private void PART_BuildingSearchComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any focus loss on the combo box closes the popup, whatever the selection.
            VM.IsBuildingSearchPopupOpen = false;
        }
    }
}
