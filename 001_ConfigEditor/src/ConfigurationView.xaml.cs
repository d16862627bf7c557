/*
 * Builds a fixed diagram of named blocks laid out in columns, joins them with links, and keeps
 * those links in step with a configuration assigned through BlocksProperties. The constructor
 * creates every block, port and link once through AddBlocks. Assigning BlocksProperties then gives
 * each block its property list and sets each link's target from the matching property value, and
 * State turns the configuration back into a single command. Links start hidden: selection, hover
 * and link target changes call UpdateLinks, which shows only the links reachable upward or
 * downward from the selected or hovered blocks. Disabling a block dims it, and AutoZoomToFit keeps
 * the page fitted to the viewport.
 */
using ScpiUtils;
using Syncfusion.UI.Xaml.Diagram;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ConfigEditor {
  /// <summary>
  /// Interaction logic for ConfigurationView.xaml
  /// </summary>
  public partial class ConfigurationView : UserControl {
    #region Private properties
    /// <summary>
    /// Receives the properties of configuration entries that match no block. AddBlocks must create
    /// it, because the BlocksProperties setter indexes it directly.
    /// </summary>
    private const string DEFAULT_BLOCK_NAME = "Time Controller";
    private readonly Brush BACKGROUND = Brushes.White;
    /// <summary>
    /// Blocks currently dimmed, kept so that a new DisabledBlocksOpacity can be applied to them
    /// again.
    /// </summary>
    private List<BlockViewModel> disabledBlocks = new List<BlockViewModel>();
    /// <summary>
    /// Holds the selected blocks in the order they were selected, with no duplicates.
    /// </summary>
    private List<BlockViewModel> selectedBlocks = new List<BlockViewModel>();
    /// <summary>
    /// Maps a block name to its port and is filled during the layout loop in AddBlocks. Every
    /// LinkViewModel gets this map, so it must be complete before any link is created.
    /// </summary>
    private Dictionary<string, IPort> BlockPorts = new Dictionary<string, IPort>();
    /// <summary>
    /// Every created block keyed by name, including the default block, which is never placed on the
    /// diagram. CreateBlock overwrites an entry whose name is already present.
    /// </summary>
    private Dictionary<string, BlockViewModel> Blocks = new Dictionary<string, BlockViewModel>();
    /// <summary>
    /// Every link view, in the order AddBlocks created them. UpdateLinks walks this list to set
    /// visibility.
    /// </summary>
    private List<LinkViewModel> Links = new List<LinkViewModel>();
    /// <summary>
    /// Starts empty, so State returns an empty command until a configuration is assigned.
    /// </summary>
    private IReadOnlyDictionary<string, IReadOnlyList<BlockProperty>> blocksProperties = new Dictionary<string, IReadOnlyList<BlockProperty>>();

    public BlockViewModel DefaultBlock;

    #endregion

    #region Public methods
    /// <summary>
    /// Order matters here. The diagram exists only after InitializeComponent. AddBlocks must run
    /// before AutoZoomToFit is set, because that setting fits the page to the content at once.
    /// </summary>
    public ConfigurationView() {
      InitializeComponent();

      diagram.PageSettings.PageBackground = diagram.Background = BACKGROUND;
      diagram.FirstSelectionIndicatorStyle = new Style();
      diagram.NodeSelectionIndicatorStyle = new Style();
      diagram.Constraints = (GraphConstraints)530688;

      AddBlocks();

      // The fit is repeated once the diagram is loaded, when its viewport has a real size.
      this.diagram.Loaded += Diagram_Loaded;

      // The default is false, so this assignment runs AutoZoomToFitChanged, which hooks the
      // viewport event and fits once.
      this.AutoZoomToFit = true;

      ((SelectorViewModel)this.diagram.SelectedItems).SelectorConstraints = (SelectorConstraints)1;
    }

    /// <summary>
    /// Attached only while AutoZoomToFit is true. Any change in viewport size refits the page.
    /// After load, a zoom change sets MinZoom to the larger of the two viewport-to-page ratios. For
    /// example, a 800x600 viewport over a 1600x900 page gives zoomX 0.5 and zoomY about 0.667, so
    /// MinZoom becomes about 0.667.
    /// </summary>
    private void Diagram_ViewPortChangedEvent(object sender, Syncfusion.UI.Xaml.Diagram.ChangeEventArgs<object, Syncfusion.UI.Xaml.Diagram.ScrollChanged> args) {
      if (args.OldValue.ViewPort.Height != args.NewValue.ViewPort.Height ||
        args.OldValue.ViewPort.Width != args.NewValue.ViewPort.Width) {
        this.ZoomToFit();
      }
      // The minimum zoom is only recalculated once the control is loaded.
      if (this.IsLoaded) {
        if (args.NewValue.CurrentZoom != args.OldValue.CurrentZoom) {
          var pagebounds = args.NewValue.PageBounds;
          var viewPort = args.NewValue.ViewPort;
          var zoomX = viewPort.Width / pagebounds.Width;
          var zoomY = viewPort.Height / pagebounds.Height;
          if (zoomX > zoomY) {
            this.diagram.ScrollSettings.MinZoom = zoomX;
          } else {
            this.diagram.ScrollSettings.MinZoom = zoomY;
          }
        }
      }
    }

    private void Diagram_Loaded(object sender, RoutedEventArgs e) {
      this.ZoomToFit();
    }

    /// <summary>
    /// Public, so a host can also refit on demand. It runs the diagram's fit-to-page command with a
    /// 10-pixel margin.
    /// </summary>
    public void ZoomToFit() {
      ((IGraphInfo)this.diagram.Info).Commands.FitToPage.Execute(new FitToPageParameter() { FitToPage = (FitToPage)3, Margin = new Thickness(10) });
    }

    #endregion

    #region Dependency properties

    public IReadOnlyDictionary<string, IReadOnlyList<BlockProperty>> BlocksProperties {
      get { return blocksProperties; }

      // A null value makes the first loop throw, since it calls ContainsKey on the new dictionary.
      // The field is assigned first because both loops read it back through the getter.
      set {
        blocksProperties = value;

        var unusedProperties = new List<BlockProperty>();

        // properties from blocks are reset as the links point to none anyway
        foreach (var blockName in Blocks.Keys) {
          if (!BlocksProperties.ContainsKey(blockName)) {
            var block = Blocks[blockName];
            block.DataModel.Properties = new List<BlockProperty>();
            foreach (var link in block.DataModel.Links) {
              link.TargetBlock = null;
            }
          }
        }

        // configuration blocks properties are set to blocks and links are initialized
        foreach (var blockConfigName in BlocksProperties.Keys) {
          var blockProperties = BlocksProperties[blockConfigName];
          if (!Blocks.ContainsKey(blockConfigName)) {
            unusedProperties.AddRange(blockProperties);
          } else {
            var block = Blocks[blockConfigName];
            var blockModel = block.DataModel;

            blockModel.Properties = blockProperties;
            foreach (var link in blockModel.Links) {
              // A prefix match is enough, so the first matching property in list order wins. If
              // nothing matches, or the value is null, the link ends up with no target.
              var linkProperty = blockProperties.FirstOrDefault(property => property.Name.StartsWith(ScpiCommand.Abbreviate(link.Command)));
              BlockDataModel targetBlock = null;
              if (linkProperty != null && linkProperty.Value != null) {
                // A value naming no known block yields a fresh model that is not registered in
                // Blocks. GetLinksBelow therefore ignores such a link, and GetLinksAbove never
                // reaches it.
                targetBlock = Blocks.ContainsKey(linkProperty.Value) ? Blocks[linkProperty.Value].DataModel : new BlockDataModel(linkProperty.Value);
              }
              link.TargetBlock = targetBlock;
            }
          }
        }

        // This always replaces the default block's properties, even when the configuration has its
        // own entry under that name. With no unknown keys, the list is empty.
        Blocks[DEFAULT_BLOCK_NAME].DataModel.Properties = unusedProperties;
      }
    }

    /// <summary>
    /// Only ReadWrite properties contribute, each as an abbreviated "name value" command appended in
    /// dictionary enumeration order. Properties of unknown blocks are included because this reads
    /// the raw configuration, not the blocks. An empty configuration yields an empty command.
    /// </summary>
    public ScpiCommand State {
      get {
        // Starts from an empty command. Each ReadWrite property then adds one abbreviated "name
        // value" piece through ScpiCommand's += operator.
        var state = (ScpiCommand)"";

        foreach (var blockProperties in BlocksProperties.Values) {
          foreach (var property in blockProperties) {
            if (property.Type == BlockPropertyType.ReadWrite) {
              state += ScpiCommand.Abbreviate(property.Name + " " + property.Value);
            }
          }
        }

        return state;
      }
    }

    #region Disabled blocks opacity property

    /// <summary>
    /// Defaults to 0.5. A block takes this value when it is disabled, and the callback reapplies it
    /// to every block already disabled.
    /// </summary>
    public static readonly DependencyProperty DisabledBlocksOpacityProperty =
            DependencyProperty.Register("DisabledBlocksOpacity",
                                        typeof(double),
                                        typeof(ConfigurationView),
                                        new PropertyMetadata(0.5, DisabledBlocksOpacityChanged));

    public double DisabledBlocksOpacity {
      get { return (double)GetValue(DisabledBlocksOpacityProperty); }

      set { SetValue(DisabledBlocksOpacityProperty, value); }
    }

    private static void DisabledBlocksOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var configView = (ConfigurationView)d;

      configView.disabledBlocks.ForEach(block => block.Opacity = configView.DisabledBlocksOpacity);
    }

    #endregion

    #region Auto zoom to fit property

    /// <summary>
    /// Defaults to false. The constructor switches it on.
    /// </summary>
    public static readonly DependencyProperty AutoZoomToFitProperty =
            DependencyProperty.Register("AutoZoomToFit",
                                        typeof(bool),
                                        typeof(ConfigurationView),
                                        new PropertyMetadata(false, AutoZoomToFitChanged));

    public bool AutoZoomToFit {
      get { return (bool)GetValue(AutoZoomToFitProperty); }

      set { SetValue(AutoZoomToFitProperty, value); }
    }

    /// <summary>
    /// WPF runs this callback only when the value really changes. Turning it on therefore
    /// subscribes the viewport handler once, and turning it off removes that one subscription.
    /// </summary>
    private static void AutoZoomToFitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var configView = (ConfigurationView)d;
      var info = (IGraphInfo)configView.diagram.Info;

      if (configView.AutoZoomToFit) {
        // User content zoom is turned off while auto-fit is on.
        configView.diagram.Constraints &= ~GraphConstraints.ContentZoom;

        // the following is needed so that it always zooms to fit even if
        // zooming out by other means or panning after zoom to fit is performed
        info.ViewPortChangedEvent += configView.Diagram_ViewPortChangedEvent;

        configView.ZoomToFit();
      } else {
        // Puts back a fixed minimum zoom, since the viewport handler had raised MinZoom to the fit
        // ratio.
        configView.diagram.ScrollSettings.MinZoom = 0.3;
        configView.diagram.Constraints |= GraphConstraints.ContentZoom;
        info.ViewPortChangedEvent -= configView.Diagram_ViewPortChangedEvent;
      }
    }

    #endregion

    #endregion

    #region Events and event handlers

    /// <summary>
    /// Returns a copy, so callers cannot change the internal selection list.
    /// </summary>
    public BlockViewModel[] SelectedBlocks => selectedBlocks.ToArray();
    #region Block Events

    /// <summary>
    /// Raised after each selection toggle of any block, once selectedBlocks is updated and before
    /// link visibility is refreshed.
    /// </summary>
    public event EventHandler SelectedBlocksChanged;
    /// <summary>
    /// This nested delegate hides System.EventHandler inside the class, so SelectedBlocksChanged is
    /// typed with it.
    /// </summary>
    public delegate void EventHandler(object sender, EventArgs e);

    #endregion

    /// <summary>
    /// Creates the model and view, registers the view in Blocks, and wires its enabled, selection
    /// and hover events. Each row of links is one link, read by LinkDataModel.FromStrings. The
    /// block is not yet on the diagram or in BlockPorts; AddBlocks does that.
    /// </summary>
    private BlockViewModel CreateBlock(string name, string[,] links = null) {
      var blockModel = new BlockDataModel(name);
      if (links != null) {
        blockModel.Links = LinkDataModel.FromStrings(links);
      }
      blockModel.IsEnabledChanged += Block_IsEnabledChanged;

      var blockViewModel = new BlockViewModel(blockModel, false);
      Blocks[name] = blockViewModel;
      blockViewModel.IsSelectedChanged += BlockView_IsSelectedChanged;
      blockViewModel.MouseEnter += BlockView_MouseEnter;
      blockViewModel.MouseLeave += BlockView_MouseLeave;

      return blockViewModel;
    }
    /// <summary>
    /// The block is found by name, so only blocks registered through CreateBlock can raise this.
    /// Enabling sets opacity back to 1.
    /// </summary>
    private void Block_IsEnabledChanged(object sender, EventArgs e) {
      var blockModel = sender as BlockDataModel;
      var block = Blocks[blockModel.Name];

      if (blockModel.IsEnabled) {
        block.Opacity = 1;
        disabledBlocks.Remove(block);
      } else {
        block.Opacity = DisabledBlocksOpacity;
        disabledBlocks.Add(block);
      }
    }
    /// <summary>
    /// Creates every block in eight column groups, places them, registers their ports and nodes,
    /// and then creates the links. Links come last because each LinkViewModel needs the full port
    /// map.
    /// </summary>
    private void AddBlocks() {
      List<BlockViewModel> startAndInputBlocks = new List<BlockViewModel>(),
                            delayBlocks = new List<BlockViewModel>(),
                            generationBlocks = new List<BlockViewModel>(),
                            timeScanBlocks1 = new List<BlockViewModel>(),
                            timeScanBlocks2 = new List<BlockViewModel>(),
                            timeScanBlocks3 = new List<BlockViewModel>(),
                            dataBlocks = new List<BlockViewModel>(),
                            outBlocks = new List<BlockViewModel>();

      // The default block is put in no column group, so it never gets a port or a diagram node,
      // but it stays in Blocks.
      DefaultBlock = CreateBlock(DEFAULT_BLOCK_NAME);

      startAndInputBlocks.Add(CreateBlock("STAR"));
      startAndInputBlocks.Add(CreateBlock("INPU1"));
      startAndInputBlocks.Add(CreateBlock("INPU2"));
      startAndInputBlocks.Add(CreateBlock("INPU3"));
      startAndInputBlocks.Add(CreateBlock("INPU4"));

      // Each of these blocks carries a single link.
      delayBlocks.Add(CreateBlock("DELA1", new string[,] {
        {"DELA1:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA2", new string[,] {
        {"DELA2:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA3", new string[,] {
        {"DELA3:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA4", new string[,] {
        {"DELA4:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA5", new string[,] {
        {"DELA5:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA6", new string[,] {
        {"DELA6:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA7", new string[,] {
        {"DELA7:LINK","" }
      }));
      delayBlocks.Add(CreateBlock("DELA8", new string[,] {
        {"DELA8:LINK","" }
      }));

      // REC joins the eight GEN blocks in the same column, making nine.
      generationBlocks.Add(CreateBlock("GEN1", new string[,] {
        {"GEN1:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN2", new string[,] {
        {"GEN2:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN3", new string[,] {
        {"GEN3:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN4", new string[,] {
        {"GEN4:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN5", new string[,] {
        {"GEN5:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN6", new string[,] {
        {"GEN6:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN7", new string[,] {
        {"GEN7:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("GEN8", new string[,] {
        {"GEN8:TRIG:LINK","TRIG" }
      }));
      generationBlocks.Add(CreateBlock("REC", new string[,] {
        {"REC:TRIG:LINK","TRIG" }
      }));

      // The twenty-four TSCO blocks are split into three columns of eight, each block with four
      // links.
      timeScanBlocks1.Add(CreateBlock("TSCO1", new string[,] {
        {"TSCO1:FIR:LINK","FIR"},
        {"TSCO1:SEC:LINK","SEC"},
        {"TSCO1:WIND:BEGI:LINK","BEGI"},
        {"TSCO1:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO2", new string[,] {
        {"TSCO2:FIR:LINK","FIR"},
        {"TSCO2:SEC:LINK","SEC"},
        {"TSCO2:WIND:BEGI:LINK","BEGI"},
        {"TSCO2:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO3", new string[,] {
        {"TSCO3:FIR:LINK","FIR"},
        {"TSCO3:SEC:LINK","SEC"},
        {"TSCO3:WIND:BEGI:LINK","BEGI"},
        {"TSCO3:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO4", new string[,] {
        {"TSCO4:FIR:LINK","FIR"},
        {"TSCO4:SEC:LINK","SEC"},
        {"TSCO4:WIND:BEGI:LINK","BEGI"},
        {"TSCO4:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO5", new string[,] {
        {"TSCO5:FIR:LINK","FIR"},
        {"TSCO5:SEC:LINK","SEC"},
        {"TSCO5:WIND:BEGI:LINK","BEGI"},
        {"TSCO5:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO6", new string[,] {
        {"TSCO6:FIR:LINK","FIR"},
        {"TSCO6:SEC:LINK","SEC"},
        {"TSCO6:WIND:BEGI:LINK","BEGI"},
        {"TSCO6:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO7", new string[,] {
        {"TSCO7:FIR:LINK","FIR"},
        {"TSCO7:SEC:LINK","SEC"},
        {"TSCO7:WIND:BEGI:LINK","BEGI"},
        {"TSCO7:WIND:END:LINK","END"},
      }));
      timeScanBlocks1.Add(CreateBlock("TSCO8", new string[,] {
        {"TSCO8:FIR:LINK", "FIR"},
        {"TSCO8:SEC:LINK", "SEC"},
        {"TSCO8:WIND:BEGI:LINK","BEGI"},
        {"TSCO8:WIND:END:LINK","END"},
      }));

      timeScanBlocks2.Add(CreateBlock("TSCO9", new string[,] {
        {"TSCO9:FIR:LINK", "FIR"},
        {"TSCO9:SEC:LINK", "SEC"},
        {"TSCO9:WIND:BEGI:LINK","BEGI"},
        {"TSCO9:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO10", new string[,] {
        {"TSCO10:FIR:LINK", "FIR"},
        {"TSCO10:SEC:LINK", "SEC"},
        {"TSCO10:WIND:BEGI:LINK","BEGI"},
        {"TSCO10:WIND:END:LINK","END"}
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO11", new string[,] {
        {"TSCO11:FIR:LINK", "FIR"},
        {"TSCO11:SEC:LINK", "SEC"},
        {"TSCO11:WIND:BEGI:LINK","BEGI"},
        {"TSCO11:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO12", new string[,] {
        {"TSCO12:FIR:LINK", "FIR"},
        {"TSCO12:SEC:LINK", "SEC"},
        {"TSCO12:WIND:BEGI:LINK","BEGI"},
        {"TSCO12:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO13", new string[,] {
        {"TSCO13:FIR:LINK", "FIR"},
        {"TSCO13:SEC:LINK", "SEC"},
        {"TSCO13:WIND:BEGI:LINK","BEGI"},
        {"TSCO13:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO14", new string[,] {
        {"TSCO14:FIR:LINK", "FIR"},
        {"TSCO14:SEC:LINK", "SEC"},
        {"TSCO14:WIND:BEGI:LINK","BEGI"},
        {"TSCO14:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO15", new string[,] {
        {"TSCO15:FIR:LINK", "FIR"},
        {"TSCO15:SEC:LINK", "SEC"},
        {"TSCO15:WIND:BEGI:LINK","BEGI"},
        {"TSCO15:WIND:END:LINK","END"},
      }));
      timeScanBlocks2.Add(CreateBlock("TSCO16", new string[,] {
        {"TSCO16:FIR:LINK", "FIR"},
        {"TSCO16:SEC:LINK", "SEC"},
        {"TSCO16:WIND:BEGI:LINK","BEGI"},
        {"TSCO16:WIND:END:LINK","END"},
      }));

      timeScanBlocks3.Add(CreateBlock("TSCO17", new string[,] {
        {"TSCO17:FIR:LINK", "FIR"},
        {"TSCO17:SEC:LINK", "SEC"},
        {"TSCO17:WIND:BEGI:LINK","BEGI"},
        {"TSCO17:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO18", new string[,] {
        {"TSCO18:FIR:LINK", "FIR"},
        {"TSCO18:SEC:LINK", "SEC"},
        {"TSCO18:WIND:BEGI:LINK","BEGI"},
        {"TSCO18:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO19", new string[,] {
        {"TSCO19:FIR:LINK", "FIR"},
        {"TSCO19:SEC:LINK", "SEC"},
        {"TSCO19:WIND:BEGI:LINK","BEGI"},
        {"TSCO19:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO20", new string[,] {
        {"TSCO20:FIR:LINK", "FIR"},
        {"TSCO20:SEC:LINK", "SEC"},
        {"TSCO20:WIND:BEGI:LINK","BEGI"},
        {"TSCO20:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO21", new string[,] {
        {"TSCO21:FIR:LINK", "FIR"},
        {"TSCO21:SEC:LINK", "SEC"},
        {"TSCO21:WIND:BEGI:LINK","BEGI"},
        {"TSCO21:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO22", new string[,] {
        {"TSCO22:FIR:LINK", "FIR"},
        {"TSCO22:SEC:LINK", "SEC"},
        {"TSCO22:WIND:BEGI:LINK","BEGI"},
        {"TSCO22:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO23", new string[,] {
        {"TSCO23:FIR:LINK", "FIR"},
        {"TSCO23:SEC:LINK", "SEC"},
        {"TSCO23:WIND:BEGI:LINK","BEGI"},
        {"TSCO23:WIND:END:LINK","END"},
      }));
      timeScanBlocks3.Add(CreateBlock("TSCO24", new string[,] {
        {"TSCO24:FIR:LINK", "FIR"},
        {"TSCO24:SEC:LINK", "SEC"},
        {"TSCO24:WIND:BEGI:LINK","BEGI"},
        {"TSCO24:WIND:END:LINK","END"},
      }));

      // HIST and RAW blocks each carry three links.
      dataBlocks.Add(CreateBlock("HIST1", new string[,] {
        { "HIST1:REF:LINK","REF"},
        { "HIST1:STOP:LINK","STOP"},
        { "HIST1:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("HIST2", new string[,] {
        { "HIST2:REF:LINK","REF"},
        { "HIST2:STOP:LINK","STOP"},
        { "HIST2:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("HIST3", new string[,] {
        { "HIST3:REF:LINK","REF"},
        { "HIST3:STOP:LINK","STOP"},
        { "HIST3:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("HIST4", new string[,] {
        { "HIST4:REF:LINK","REF"},
        { "HIST4:STOP:LINK","STOP"},
        { "HIST4:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("RAW1", new string[,] {
        { "RAW1:REF:LINK","REF"},
        { "RAW1:STOP:LINK","STOP"},
        { "RAW1:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("RAW2", new string[,] {
        { "RAW2:REF:LINK","REF"},
        { "RAW2:STOP:LINK","STOP"},
        { "RAW2:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("RAW3", new string[,] {
        { "RAW3:REF:LINK","REF"},
        { "RAW3:STOP:LINK","STOP"},
        { "RAW3:ENAB:LINK","ENAB"}
      }));
      dataBlocks.Add(CreateBlock("RAW4", new string[,] {
        { "RAW4:REF:LINK","REF"},
        { "RAW4:STOP:LINK","STOP"},
        { "RAW4:ENAB:LINK","ENAB"}
      }));

      outBlocks.Add(CreateBlock("OUTP1", new string[,] {
        { "OUTP1:LINK","" }
      }));
      outBlocks.Add(CreateBlock("OUTP2", new string[,] {
        { "OUTP2:LINK","" }
      }));
      outBlocks.Add(CreateBlock("OUTP3", new string[,] {
        { "OUTP3:LINK","" }
      }));
      outBlocks.Add(CreateBlock("OUTP4", new string[,] {
        { "OUTP4:LINK","" }
      }));
      outBlocks.Add(CreateBlock("OUTL", new string[,] {
        { "OUTL:LINK","" }
      }));

      // The position in this array is the column index used for OffsetX.
      var categories = new List<BlockViewModel>[] {
        startAndInputBlocks,  delayBlocks, generationBlocks, timeScanBlocks1, timeScanBlocks2, timeScanBlocks3, dataBlocks, outBlocks
      };

      // Setting offsets and adding blocks
      for (int i = 0; i < categories.Length; i++) {
        var category = categories[i];
        for (int n = 0; n < category.Count; n++) {
          var block = category[n];

          // For example, TSCO10 is at n = 1 in timeScanBlocks2, where i = 4, so it sits at OffsetX
          // 850 and OffsetY 150.
          block.OffsetX = (i * 200) + 50; // move to the right 200px each category 
          block.OffsetY = (n * 100) + 50; // move 100px per block

          // Catches a name that appears twice across the groups. CreateBlock would silently
          // overwrite such a name in Blocks.
          if (BlockPorts.ContainsKey(block.DataModel.Name)) {
            throw new Exception("Port defined mutiple times.");
          } else {
            BlockPorts[block.DataModel.Name] = block.BlockPort;
          }

          (this.diagram.Nodes as NodeCollection).Add(block);
        }
      }

      // Runs over Blocks rather than the groups, so the link order follows the dictionary. The
      // default block has no links to add.
      foreach (var block in Blocks.Values) {
        foreach (var linkData in block.DataModel.Links) {
          var link = new LinkViewModel(linkData, this.BlockPorts);

          Links.Add(link);
          connectors.Add(link);
          // Any change to a link's "Target" property refreshes which links are visible.
          linkData.PropertyChanged += Link_PropertyChanged;
        }
      }
    }

    /// <summary>
    /// Adds or removes the block as its selection flips, then notifies listeners and recomputes
    /// visible links.
    /// </summary>
    private void BlockView_IsSelectedChanged(object sender, EventArgs e) {
      var blockView = sender as BlockViewModel;

      if (blockView.IsSelected) {
        if (!selectedBlocks.Contains(blockView)) {
          selectedBlocks.Add(blockView);
        }
      } else {
        selectedBlocks.Remove(blockView);
      }

      SelectedBlocksChanged?.Invoke(this, new EventArgs());
      UpdateLinks();
    }

    private void Link_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyName == "Target") {
        UpdateLinks();
      }
    }

    #region Hover events

    public BlockViewModel HoveredBlock { get; private set; }

    /// <summary>
    /// Clears the hover whichever block is left.
    /// </summary>
    private void BlockView_MouseLeave(object sender, MouseEventArgs e) {
      HoveredBlock = null;
      UpdateLinks();
    }

    private void BlockView_MouseEnter(object sender, MouseEventArgs e) {
      HoveredBlock = sender as BlockViewModel;
      UpdateLinks();
    }

    #endregion

    #region Update links

    /// <summary>
    /// Each selected block's walk is seeded with the links already gathered. This lets the cycle
    /// guards in GetLinksBelow and GetLinksAbove skip parts already covered.
    /// </summary>
    private LinkDataModel[] GetSelectedBlocksLinks() {
      var links = new LinkDataModel[0];

      selectedBlocks.ForEach(block => {
        links = links.Union(GetLinks(block.DataModel, links)).ToArray();
      });

      return links;
    }

    private LinkDataModel[] GetHoveredBlocksLinks() {
      var links = new LinkDataModel[0];

      if (HoveredBlock != null) {
        links = links.Union(GetLinks(HoveredBlock.DataModel, links)).ToArray();
      }

      return links;
    }

    /// <summary>
    /// A link is shown only when its data model is among the links reached from selected or hovered
    /// blocks. With nothing selected or hovered, every link is hidden.
    /// </summary>
    private void UpdateLinks() {
      var visibleLinks = GetSelectedBlocksLinks().Union(GetHoveredBlocksLinks()).ToArray();

      foreach (var link in Links) {
        link.IsVisible = visibleLinks.Contains(link.DataModel);
      }
    }

    /// <summary>
    /// Gathers this block's own links to registered blocks, merges in the seed, then walks down
    /// through link targets. The result keeps the seed links as well.
    /// </summary>
    private LinkDataModel[] GetLinksBelow(BlockDataModel block, LinkDataModel[] linksAbove = null) {
      var linksBelow = new List<LinkDataModel>(block.Links).FindAll(link => link.TargetBlock != null && Blocks.ContainsKey(link.TargetBlock.Name)).ToArray();

      if (linksAbove != null) {
        linksBelow = linksAbove.Union(linksBelow).ToArray();
      }

      foreach (var link in block.Links) {
        if (link.TargetBlock != null) {
          // Recursion only descends into a target whose links to registered blocks (the only ones
          // collected) are not all collected yet, which stops cycles between blocks. All() is true
          // for a target with no links, so such targets are never entered.
          if (link.TargetBlock.Links.All(belowBlockLink => linksBelow.Contains(belowBlockLink) || belowBlockLink.TargetBlock == null || !Blocks.ContainsKey(belowBlockLink.TargetBlock.Name)) == false) {
            linksBelow = linksBelow.Union(GetLinksBelow(link.TargetBlock, linksBelow)).ToArray();
          }
        }
      }

      return linksBelow;
    }

    /// <summary>
    /// Finds blocks whose links point at this exact model instance, then adds those links and walks
    /// up from each such block. A source is skipped when a gathered link already has it as Target,
    /// which ends cycles. Blocks only match when targets were resolved from Blocks, because the
    /// comparison is by reference.
    /// </summary>
    private LinkDataModel[] GetLinksAbove(BlockDataModel block, LinkDataModel[] linksBelow = null) {
      var linksAbove = linksBelow ?? new LinkDataModel[0];

      foreach (var aBlock in Blocks.Values) {
        var alinks = aBlock.DataModel.Links.Where(link => link.TargetBlock == block).ToArray();

        if (alinks.Length > 0 && linksAbove.Any(linkAbove => linkAbove.Target == aBlock.DataModel.Name) == false) {
          linksAbove = linksAbove.Union(alinks).ToArray();
          linksAbove = linksBelow.Union(GetLinksAbove(aBlock.DataModel, linksAbove)).ToArray();
        }
      }

      return linksAbove;
    }

    /// <summary>
    /// Combines the downward and upward walks. For example, if GEN1 links to DELA1 and DELA1 links
    /// to INPU1, then DELA1 yields both links.
    /// </summary>
    private LinkDataModel[] GetLinks(BlockDataModel block, LinkDataModel[] links = null) {
      return GetLinksBelow(block, links).Union(GetLinksAbove(block, links)).ToArray();
    }

    #endregion

    #endregion
  }
}
