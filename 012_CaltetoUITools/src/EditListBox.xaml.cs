/*
 * Code-behind for a list editor whose items can be added and removed. Assigning ItemsSource sets
 * ItemsSourceView, the list the handlers edit. Lists of strings, ints or doubles are wrapped in a
 * ValueListView, and other lists are used as they are. AddItem either lets the wrapper add an
 * entry or adds a default instance of the element type inferred by GetItemsType, and RemoveItem
 * deletes the SelectedItem.
 */
namespace Calteto.UI.Tools
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;


    public partial class EditListBox
    {
        public EditListBox()
        {
            InitializeComponent();
            // FindResource throws if no selfStyle resource is found, and the as cast leaves Style
            // null if the resource is not a Style. It runs after InitializeComponent so resources
            // from the XAML are loaded.
            Style = FindResource("selfStyle") as Style;
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public object? SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public object Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(ConverterProperty);
            set => SetValue(ConverterProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// The list the add and remove handlers change; ItemsSourceChanged sets it to ItemsSource
        /// itself or to its ValueListView wrapper.
        /// </summary>
        public IList ItemsSourceView
        {
            get => (IList)GetValue(ItemsSourceViewProperty);
            set => SetValue(ItemsSourceViewProperty, value);
        }

        /// <summary>
        /// Typed object so any value can be bound, but only IList values produce an editable view.
        /// </summary>
        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
            "Header",
            typeof(object),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(
            "HeaderTemplate",
            typeof(DataTemplate),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
            "SelectedItem",
            typeof(object),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
            "Watermark",
            typeof(object),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty ConverterProperty =
            DependencyProperty.Register(
            "Converter",
            typeof(IValueConverter),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(EditListBox),
            new PropertyMetadata(null),
            null);

        public static readonly DependencyProperty ItemsSourceViewProperty =
            DependencyProperty.Register("ItemsSourceView", typeof(IList), typeof(EditListBox), new PropertyMetadata(null), null);

        public static readonly DependencyProperty ItemsSourceProperty =
                    DependencyProperty.Register("ItemsSource", typeof(object), typeof(EditListBox), new PropertyMetadata(
                            null, new PropertyChangedCallback(ItemsSourceChanged)));

        static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditListBox edImg)
            {
                // Only IList values set a view; an array counts, and a string[] is wrapped because
                // arrays implement IList<string>.
                if (e.NewValue is IList collection)
                {
                    // Check your types and do custom Collection Views
                    if (e.NewValue is IList<string> || e.NewValue is IList<int> || e.NewValue is IList<double>)
                    {
                        edImg.ItemsSourceView = new ValueListView(collection);
                    }
                    else
                    {
                        edImg.ItemsSourceView = collection;
                    }
                }

            }
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor or a value type. For
        /// an empty non-generic list the inferred type is object, so a plain object is added.
        /// </summary>
        object Default()
        {
            Type type = GetItemsType();
            return Activator.CreateInstance(type);
        }

        Type GetItemsType()
        {
            // ItemsSource is preferred, so a wrapped list is examined as the original list rather
            // than the wrapper.
            object source = ItemsSource ?? ItemsSourceView;
            Type type = source.GetType();
            Type? itemsType = null;
            // Is it IEnumerable?
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                // If generic type, get generic type
                if (type.IsGenericType)
                {
                    // The first type argument is taken, so List<Person> or
                    // ObservableCollection<Person> gives Person.
                    itemsType = type.GetGenericArguments()[0];
                }
                else if (type.HasElementType)
                {
                    // An array such as Person[] gives Person.
                    itemsType = type.GetElementType();
                }
                else
                {
                    // Examine sample data
                    IEnumerator enumerator = (source as IEnumerable).GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        // The first element decides, so an ArrayList starting with a Person gives
                        // Person even if later elements differ.
                        itemsType = enumerator.Current.GetType();
                    }
                    else
                    {
                        itemsType = typeof(object);
                    }
                }
            }
            // A source that is not IEnumerable leaves the result null.
            return itemsType;
        }

        /// <summary>
        /// Does nothing when there is no selection or the list is fixed-size, such as an array.
        /// Otherwise it removes from ItemsSourceView, which is the source list unless it was wrapped.
        /// </summary>
        void RemoveItem(object sender, RoutedEventArgs e)
        {
            var si = SelectedItem;
            if (si != null && !ItemsSourceView.IsFixedSize)
            {
                // For an ordinary list, IList.Remove takes out only the first element equal to the
                // selection, so of two equal entries one remains.
                ItemsSourceView.Remove(si);
            }
        }

        /// <summary>
        /// Wrapped value lists create their own new entry. Other lists get a default-constructed
        /// element of the inferred item type, except a fixed-size list such as an array, which,
        /// as in a wrapped value list, gets nothing.
        /// </summary>
        void AddItem(object sender, RoutedEventArgs e)
        {
            if (ItemsSourceView is ValueListView vlv)
                vlv.AddNew();
            else if (!ItemsSourceView.IsFixedSize)
                ItemsSourceView.Add(Default());
        }
    }
}
