using Calteto.Tools;
using Calteto.UI.Tools.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calteto.UI.Tools
{
    public class EditableListBox : BaseListControl
    {

        private Button btnAdd;
        private Button btnRemove;

        public EditableListBox()
        {
            // Setting the style key to this type makes the control look up the default style and
            // template keyed by EditableListBox.
            DefaultStyleKey = typeof(EditableListBox);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts are found by name, and a missing or mistyped part comes back null, so
            // each one is checked before use.
            ItemsPanel = GetTemplateChild("itemsPanel") as Panel;
            btnAdd = GetTemplateChild("btnAdd") as Button;
            if (btnAdd != null)
            {
                btnAdd.Click += btnAdd_Click;
            }
            btnRemove = GetTemplateChild("btnRemove") as Button;
            if (btnRemove != null)
            {
                btnRemove.Click += btnRemove_Click;
            }
            if (ItemsPanel != null)
            {
                CreateItems();
            }
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (dSource == null)
            {
                return;
            }
            // AddNew returns null when no entry was added; only a returned index gets a container.
            int? index = dSource.AddNew();
            if (index != null)
            {
                EditableListBoxItem newItem = AddItem(index.Value);
                SetCurrent(newItem, false, false);
                newItem.IsSelected = true;
                newItem.Focus();

                // DisplayEditor is queued on the dispatcher, so it runs after this click handler
                // has finished selecting and focusing the new item.
                Action focusAction = () =>
                {
                    newItem.DisplayEditor();
                };
                Dispatcher.BeginInvoke(focusAction);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItems();
        }

        private void DeleteSelectedItems()
        {
            // Each selected container is passed to RemoveItem, then both selection lists are
            // cleared, even for items whose removal was refused.
            foreach (EditableListBoxItem item in SelectedContainerItems)
            {
                RemoveItem(item);
            }
            SelectedItems.Clear();
            SelectedContainerItems.Clear();
        }

        protected override void RemoveItem(EditableListBoxItem item)
        {
            // The container is removed only when the data source reports success, keeping
            // containers in step with the data.
            if (dSource.RemoveAt(item.Index))
            {
                base.RemoveItem(item);
            }
        }

        protected override void CreateItems()
        {
            if (ItemsSource == null || ItemsPanel == null)
            {
                return;
            }

            for (int i = 0; i < dSource.Count(); i++)
            {
                // The copy gives each queued action its own index; with three items AddItem gets
                // 0, 1 and 2, not the shared loop variable's final 3.
                int index = i;
                Action action = () =>
                {
                    AddItem(index);
                };
                Dispatcher.BeginInvoke(action);
            }
        }


    }
}
