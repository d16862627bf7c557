/*
 * Displays the properties of one block as a two-column grid, with names on the left and a value
 * editor chosen by property type on the right, and reports user edits and commands as events.
 * Setting Block subscribes to the block's change notifications and rebuilds the grid, and a later
 * "Properties" change rebuilds it again. Every rebuild clears the grid and creates fresh controls.
 * Their handlers write the new value into the BlockProperty before raising BlockPropertyChanged
 * with the block as sender. Histogram properties get a button that raises ShowHistogram instead.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ConfigEditor
{
    /// <summary>
    /// Logique d'interaction pour BlockPropertiesView.xaml
    /// </summary>
    public partial class BlockPropertiesView : UserControl
    {
        public delegate void BlockPropertyChangedEventHandler(object sender, BlockPropertyEventArgs e);
        public delegate void BlockPropertyHistogramShowEventHandler(object sender, BlockPropertyEventArgs e);

        public BlockPropertiesView()
        {
            InitializeComponent();
            // With no block yet, Update only clears, so the title shows "-" and the grid is empty.
            Update();
        }

        BlockDataModel block;
        public BlockDataModel Block
        {
            get { return block; }
            set
            {
                // Assigning the same block again does nothing. A different block first
                // unsubscribes from the old one, so the old block no longer triggers rebuilds of
                // this view.
                if (block != value)
                {
                    if (block != null)
                        block.PropertyChanged -= Block_PropertyChanged;
                    
                    block = value;
                    
                    if (block != null)
                        block.PropertyChanged += Block_PropertyChanged;

                    Update();
                }
            }
        }

        public event BlockPropertyChangedEventHandler BlockPropertyChanged;
        public event BlockPropertyHistogramShowEventHandler ShowHistogram;

        void Block_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the Properties collection rebuilds the rows. Other changes, such as
            // Name, reach the title through its binding.
            if (e.PropertyName == "Properties")
                Update();
        }

        /// <summary>
        /// Read-only boxes get a transparent background and editable ones a white background. Row
        /// and column are attached here, so callers only have to add the box to the grid.
        /// </summary>
        TextBox CreatePropertyTextBox(int row = 0, int column = 0, bool isReadOnly = true)
        {
            Brush backgroundColor = isReadOnly ? Brushes.Transparent : Brushes.White;
            var textbox = new TextBox
            {
                MinWidth = 80,
                FontFamily = new FontFamily("Courier New"),
                FontSize = 16,
                BorderThickness = new Thickness(0.25),
                BorderBrush = Brushes.Transparent,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = backgroundColor,
                IsReadOnly = isReadOnly,
                MaxLines = 1
            };
            Grid.SetRow(textbox, row);
            Grid.SetColumn(textbox, column);
            return textbox;
        }

        TextBox CreatePropertyTextBox(string text, int row = 0, int column = 0, bool isReadOnly = true)
        {
            var control = CreatePropertyTextBox(row, column, isReadOnly);
            control.Text = text;
            return control;
        }

        Control CreatePropertyValueWithChoicesControl(BlockProperty property, int row = 0, int column = 1)
        {
            var combobox = new ComboBox
            {
                MinWidth = 100,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontFamily = new FontFamily("Courier New"),
                FontSize = 16
            };
            foreach (var choice in property.Choices)
            {
                combobox.Items.Add(choice);
            }

            // The current value is selected before the SelectionChanged handler is attached, so
            // this initial selection raises no event. A value not among the choices leaves nothing
            // selected.
            combobox.SelectedValue = property.Value;
            combobox.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                // Value is written before the event fires, so listeners read the newly chosen
                // value from e.Property.
                property.Value = (string)combobox.SelectedValue;
                BlockPropertyChanged?.Invoke(Block, new BlockPropertyEventArgs(property));
            };
            Grid.SetRow(combobox, row);
            Grid.SetColumn(combobox, column);
            return combobox;
        }

        Control CreatePropertyValueControl(BlockProperty property, int row = 0, int column = 1)
        {
            // Only ReadWrite properties get an editable box; every other type shows its value
            // read-only.
            var textboxPropertyValue = CreatePropertyTextBox(property.Value, row, column, property.Type != BlockPropertyType.ReadWrite);
            // This flag is shared by both handlers. Once a change is committed through Enter or
            // loss of focus, this box commits no further change, so pressing Enter and then
            // leaving the box raises the event only once. A rebuild creates a fresh box and a
            // fresh flag.
            bool propertyHandled = false;
            textboxPropertyValue.LostFocus += (sender, e) =>
            {
                // Leaving the box with unchanged text sends nothing.
                if (property.Value != textboxPropertyValue.Text && !propertyHandled)
                {
                    propertyHandled = true;
                    property.Value = textboxPropertyValue.Text;
                    BlockPropertyChanged?.Invoke(Block, new BlockPropertyEventArgs(property));
                }
            };
            textboxPropertyValue.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Return && property.Value != textboxPropertyValue.Text && !propertyHandled)
                {
                    propertyHandled = true;
                    property.Value = textboxPropertyValue.Text;
                    BlockPropertyChanged?.Invoke(Block, new BlockPropertyEventArgs(property));
                }
            };
            return textboxPropertyValue;
        }

        UIElement CreatePropertyInstructionControl(BlockProperty property, int row = 0)
        {
            UIElement comp;
            var button = new Button
            {
                Height = 22,
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            // Without choices, a single execute button sends the command with whatever Value the
            // property already holds. With choices, a combo box next to the button supplies the
            // argument.
            if (property.Choices == null)
            {
                button.MinWidth = 100;
                button.Template = (ControlTemplate)Resources["ExecuteButtonTemplate"];
                button.Click += (sender, e) =>
                {
                    BlockPropertyChanged?.Invoke(Block, new BlockPropertyEventArgs(property));
                };
                comp = button;
            }
            else
            {
                button.Template = (ControlTemplate)Resources["SimpleExecuteButtonTemplate"];
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                // The fixed 2-pixel middle column spaces the combo box from the button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Pixel) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                var combobox = new ComboBox
                {
                    MinWidth = 100,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FontFamily = new FontFamily("Courier New"),
                    FontSize = 16
                };
                foreach (var choice in property.Choices)
                {
                    combobox.Items.Add(choice);
                }
                // The first choice is preselected, so pressing the button right away sends that
                // argument.
                combobox.SelectedIndex = 0;
                grid.Children.Add(combobox);
                grid.Children.Add(button);
                Grid.SetColumn(combobox, 0);
                Grid.SetColumn(button, 2);
                button.Click += (sender, e) =>
                {
                    // The selected choice becomes the property's Value just before the event is
                    // raised.
                    property.Value = (string)combobox.SelectedValue;
                    BlockPropertyChanged?.Invoke(Block, new BlockPropertyEventArgs(property));
                };
                comp = grid;
            }

            Grid.SetRow(comp, row);
            Grid.SetColumn(comp, 1);
            return comp;
        }



        UIElement CreatePropertyHistogramControl(BlockProperty property, int row = 0)
        {
            var button = new Button
            {
                Template = (ControlTemplate)Resources["HistogramButtonTemplate"],
                Height = 22,
                MinWidth = 100,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, 1);
            button.Click += (sender, e) => {
                // Unlike the other handlers, this one passes the view itself as sender, not the
                // block.
                ShowHistogram?.Invoke(this, new BlockPropertyEventArgs(property));
            };
            return button;
        }

        void Update()
        {
            Clear();
            if (block != null)
            {
                // Clear replaced the title text with "-", so the binding to the block's Name is
                // set again on every rebuild.
                textBockTitle.SetBinding(TextBlock.TextProperty, new Binding("Name") { Source = Block });
                int row = 0;
                // Rows are ordered by full property name, so "ADC:GAIN" comes before "ADC:MODE".
                // The row index starts at 0 and matches the row definition added for each
                // property.
                foreach (var property in Block.Properties.OrderBy(b => b.Name))
                {
                    gridProperties.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    gridProperties.Children.Add(CreatePropertyTextBox(property.Name, row, 0));
                    switch (property.Type)
                    {
                        case BlockPropertyType.WriteOnly:
                            gridProperties.Children.Add(CreatePropertyInstructionControl(property, row));
                            break;
                        case BlockPropertyType.Histogram:
                            gridProperties.Children.Add(CreatePropertyHistogramControl(property, row));
                            break;
                        default:
                            // Read-only, read-write and any other remaining type get a combo box
                            // when choices exist, otherwise a text box.
                            if (property.Choices != null)
                                gridProperties.Children.Add(CreatePropertyValueWithChoicesControl(property, row));
                            else
                                gridProperties.Children.Add(CreatePropertyValueControl(property, row));
                            break;
                    }
                    row++;
                }
            }
        }

        void Clear()
        {
            textBockTitle.Text = "-";
            gridProperties.RowDefinitions.Clear();
            gridProperties.Children.Clear();
        }
    }
}
