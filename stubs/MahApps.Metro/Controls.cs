// Stand-in for the MahApps.Metro package, which NuGet does not serve here: the controls this
// program uses, each derived from the nearest WPF control and doing its plain work, with only the
// members the program calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabItem : TabItem
    {
    }

    /// <summary>
    /// An on/off switch: a check box whose Header is its caption.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public object Header
        {
            get => Content;
            set => Content = value;
        }
    }

    /// <summary>
    /// A number typed in a text box; Value is null while the text is not a number, and never less
    /// than Minimum.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public double Minimum { get; set; } = double.MinValue;

        public double? Value
        {
            get => double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var valor) ? Math.Max(valor, Minimum) : (double?)null;
            set => Text = value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }
    }

    /// <summary>
    /// A time of day typed as HH:mm or HH:mm:ss; SelectedTime is null while the text is not one.
    /// </summary>
    public class TimePicker : TextBox
    {
        public TimeSpan? SelectedTime
        {
            get => TimeSpan.TryParse(Text, CultureInfo.InvariantCulture, out var hora) && hora >= TimeSpan.Zero && hora < TimeSpan.FromDays(1) ? hora : (TimeSpan?)null;
            set => Text = value?.ToString(@"hh\:mm\:ss") ?? "";
        }
    }

    public class HamburgerMenuItem : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(HamburgerMenuItem), new PropertyMetadata(true));

        public string Label { get; set; }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }
    }

    public class HamburgerMenuIconItem : HamburgerMenuItem
    {
        public object Icon { get; set; }
    }

    public class HamburgerMenuItemCollection : ObservableCollection<HamburgerMenuItem>
    {
    }

    public enum SplitViewDisplayMode
    {
        Overlay,
        Inline,
        CompactOverlay,
        CompactInline
    }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(RoutedEvent routedEvent, object clickedItem) : base(routedEvent)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }

    public delegate void ItemClickRoutedEventHandler(object sender, ItemClickEventArgs args);

    /// <summary>
    /// A side pane listing ItemsSource above OptionsItemsSource, beside Content. Clicking an
    /// enabled item raises ItemClick (or OptionsItemClick) with that item.
    /// </summary>
    public class HamburgerMenu : Decorator
    {
        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemClick), RoutingStrategy.Direct, typeof(ItemClickRoutedEventHandler), typeof(HamburgerMenu));

        public static readonly RoutedEvent OptionsItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(OptionsItemClick), RoutingStrategy.Direct, typeof(ItemClickRoutedEventHandler), typeof(HamburgerMenu));

        private readonly ListBox _itens = NovaLista();
        private readonly ListBox _opcoes = NovaLista();
        private readonly ContentPresenter _conteudo = new ContentPresenter();
        private readonly DockPanel _painel = new DockPanel { Width = 220 };

        public HamburgerMenu()
        {
            DockPanel.SetDock(_opcoes, Dock.Bottom);
            _painel.Children.Add(_opcoes);
            _painel.Children.Add(_itens);

            var raiz = new DockPanel();
            DockPanel.SetDock(_painel, Dock.Left);
            raiz.Children.Add(_painel);
            raiz.Children.Add(_conteudo);
            Child = raiz;

            _itens.SelectionChanged += (s, e) => Clicar(_itens, ItemClickEvent);
            _opcoes.SelectionChanged += (s, e) => Clicar(_opcoes, OptionsItemClickEvent);
        }

        public event ItemClickRoutedEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        public event ItemClickRoutedEventHandler OptionsItemClick
        {
            add => AddHandler(OptionsItemClickEvent, value);
            remove => RemoveHandler(OptionsItemClickEvent, value);
        }

        public IEnumerable ItemsSource
        {
            get => _itens.ItemsSource;
            set => _itens.ItemsSource = value;
        }

        public IEnumerable OptionsItemsSource
        {
            get => _opcoes.ItemsSource;
            set => _opcoes.ItemsSource = value;
        }

        public DataTemplate ItemTemplate
        {
            get => _itens.ItemTemplate;
            set => _itens.ItemTemplate = value;
        }

        public DataTemplate OptionsItemTemplate
        {
            get => _opcoes.ItemTemplate;
            set => _opcoes.ItemTemplate = value;
        }

        public bool IsPaneOpen
        {
            get => _painel.Visibility == Visibility.Visible;
            set => _painel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public SplitViewDisplayMode DisplayMode { get; set; }

        public object Content
        {
            get => _conteudo.Content;
            set => _conteudo.Content = value;
        }

        private void Clicar(ListBox lista, RoutedEvent evento)
        {
            var item = lista.SelectedItem;
            if (item == null)
                return;

            // Cleared at once, so the same item can be clicked again.
            lista.SelectedItem = null;
            RaiseEvent(new ItemClickEventArgs(evento, item));
        }

        private static ListBox NovaLista()
        {
            var estilo = new Style(typeof(ListBoxItem));
            estilo.Setters.Add(new Setter(UIElement.IsEnabledProperty, new Binding(nameof(HamburgerMenuItem.IsEnabled))));
            return new ListBox { ItemContainerStyle = estilo, BorderThickness = new Thickness(0) };
        }
    }
}
