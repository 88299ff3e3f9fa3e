/*
 * Lets the user pick a planetary schematic or structure, enter a quantity, and see the production
 * tree, the materials it needs and, optionally, market cost and value. The constructor loads
 * static data. Window_Loaded groups the schematics, builds the region list and maps raw materials
 * to planet types. btnCalculate_Click adds top-level entries to results, normalMaterials and
 * requiredSkills, then Calculate rebuilds requiredMaterials by recursing through schematic inputs
 * and may start a BackgroundWorker to fetch prices. The bw field doubles as a busy flag, so
 * Calculate, the Calculate button and Clear do nothing until the worker's completion handler
 * resets it. Results can be saved as images or CSV, or uploaded to Google Drive, with OAuth2
 * tokens cached in a settings file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DotNetOpenAuth.OAuth2;
using EveAI;
using EveAI.Live.Market;
using EveAI.Map;
using EveAI.Planetary;
using EveAI.Product;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Drive.v2;
using Google.Apis.Util;
using Wellalin.PICalc.Converter;
using Wellalin.PICalc.Data;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Wellalin.PICalc
{
    public partial class MainWindow : Window
    {
        private const string GOOGLE_CLIENT_ID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        private const string GOOGLE_CLIENT_SECRET = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// ReadAuthorizationState requires this exact first line, so a settings file without it is
        /// ignored and the user is asked to authorize again.
        /// </summary>
        private const string SETTINGS_HEADER = "PICalc OAuth2 v1";
        /// <summary>
        /// Resolves to Wellalin\PICalc\settings.dat under the roaming application-data folder; the
        /// constructor creates the directory so GetAuthorization can write the file.
        /// </summary>
        private static readonly string SETTINGS_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Wellalin" + Path.DirectorySeparatorChar + "PICalc" + Path.DirectorySeparatorChar + "settings.dat";

        private readonly TimeSpanStringConverter timeStringConvert = new TimeSpanStringConverter();
        /// <summary>
        /// Static data, filled in the constructor; internal static, so it is reachable without a
        /// reference to this window.
        /// </summary>
        internal static DataCore EveData;
        private PriceLookup priceLookup;
        /// <summary>
        /// Maps each raw material name to the planet-type words taken from matching extractor
        /// names; built in Window_Loaded and read through GetPlanetTypes.
        /// </summary>
        private Dictionary<string, List<string>> materialPlanets;

        /// <summary>
        /// Non-null while a price lookup is running: set in Calculate and cleared in
        /// bw_RunWorkerCompleted, and checked by the methods that would change results while the
        /// worker enumerates them.
        /// </summary>
        private BackgroundWorker bw;
        private readonly List<object> schematics;
        /// <summary>
        /// Keyed by processed material name and rebuilt on every Calculate; lstMaterials is bound
        /// to this instance's Values, so it has to be cleared in place, because a new dictionary
        /// would leave the list showing the old one.
        /// </summary>
        private Dictionary<string, RequiredMaterial> requiredMaterials;
        /// <summary>
        /// Top-level rows of the production tree: PISchematic roots, followed after Calculate by
        /// optional SeparatorObject, NormalMaterial and Skill rows.
        /// </summary>
        private readonly List<PIObject> results;
        private readonly List<NormalMaterial> normalMaterials;
        private readonly List<Skill> requiredSkills;

        /// <summary>
        /// Stays false until Window_Loaded finishes, so handlers fired by initial control setup can
        /// skip their work.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// When true, the Calculate button appends to the current results instead of replacing
        /// them.
        /// </summary>
        private bool advancedMode;

        public MainWindow()
        {
            InitializeComponent();

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(SETTINGS_FILE));

            schematics = new List<object>();
            requiredMaterials = new Dictionary<string, RequiredMaterial>();
            results = new List<PIObject>();
            materialPlanets = new Dictionary<string, List<string>>();
            normalMaterials = new List<NormalMaterial>();
            requiredSkills = new List<Skill>();

            //  Read in all the static data
            EveData = new DataCore();

            // Reads from the application's base directory, and only the schematics data type is
            // requested.
            var dataReader = new StaticDataDataReader(EveData, AppDomain.CurrentDomain.BaseDirectory);

            dataReader.Read(DataTypes.Schematics);

            // Region stays unset here; Window_Loaded sets it to The Forge when that region exists.
            priceLookup = new PriceLookup(new EveCentralMarketApi(EveData));

            // Summary labels stay hidden until ShowTotal runs, and the Clear button only appears
            // in advanced mode.
            lblTime.Visibility = Visibility.Hidden;
            lblCost.Visibility = Visibility.Hidden;
            lblValue.Visibility = Visibility.Hidden;
            btnClear.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Find all the PI schematics sorting then into groups
            var advanced = new List<PISchematic>();
            MarketGroup advancedGrp = null;

            var specialized = new List<PISchematic>();
            MarketGroup specialGrp = null;

            var refined = new List<PISchematic>();
            MarketGroup refinedGrp = null;

            // Sorts schematics into three lists by the market group of the first output, and keeps
            // the first group object seen for each list as its tree header.
            foreach (var s in EveData.Schematics)
            {
                try
                {
                    // A schematic whose output type or market group is null throws here, and the
                    // empty catch below skips it.
                    if (s.Output[0].Type.MarketGroup.Name == "Advanced Commodities")
                    {
                        if (advancedGrp == null)
                            advancedGrp = s.Output[0].Type.MarketGroup;

                        var pis = new PISchematic(s);

                        advanced.Add(pis);
                        continue;
                    }

                    if (s.Output[0].Type.MarketGroup.Name == "Specialized Commodities")
                    {
                        if (specialGrp == null)
                            specialGrp = s.Output[0].Type.MarketGroup;

                        var pis = new PISchematic(s);

                        specialized.Add(pis);
                        continue;
                    }

                    if (s.Output[0].Type.MarketGroup.Name == "Refined Commodities")
                    {
                        if (refinedGrp == null)
                            refinedGrp = s.Output[0].Type.MarketGroup;

                        var pis = new PISchematic(s);

                        refined.Add(pis);
                    }
                }
                catch (NullReferenceException)
                {
                }
            }

            // Kept in a variable so the treeSchematics.Loaded handler can find and expand it. The
            // tree order is advanced, specialized, refined, a separator, then structure groups.
            var advancedGroup = new PIGroup(advancedGrp, advanced);
            schematics.Add(advancedGroup);
            schematics.Add(new PIGroup(specialGrp, specialized));
            schematics.Add(new PIGroup(refinedGrp, refined));
            schematics.Add(new Separator());

            // Each child market group under these two structure groups becomes its own top-level
            // PIGroup.
            foreach (var grp in EveData.MarketGroups)
            {
                if (grp.Name == "Starbase Structures" || grp.Name == "Sovereignty Structures")
                {
                    var children = EveData.GetMarketGroupChildren(grp);

                    foreach (var child in children)
                    {
                        schematics.Add(new PIGroup(child));
                    }
                }
            }
            
            //  Setup the regions for price lookup
            var regions = new List<Region>();

            // Regions whose names start with A- through F- are left out of the price list.
            foreach (var r in EveData.Regions)
            {
                if (r.Name.StartsWith("A-") || r.Name.StartsWith("B-") || r.Name.StartsWith("C-")
                    || r.Name.StartsWith("D-") || r.Name.StartsWith("E-") || r.Name.StartsWith("F-"))
                    continue;

                regions.Add(r);

                if (r.Name == "The Forge")
                    priceLookup.Region = r;
            }

            // Alphabetical order for the region combo box.
            regions.Sort(delegate(Region r1, Region r2)
            {
                return r1.Name.CompareTo(r2.Name);
            });

            //  Setup the planet types to material types
            var extractors = new List<ProductType>();

            foreach (var product in EveData.ProductTypes)
            {
                if (product.Group.Name == "Extractors")
                    extractors.Add(product);
            }

            var materials = new List<ProductType>();

            // Only the first "Raw Materials" group whose parent is "Planetary Materials" is used;
            // the break stops after it.
            foreach (var grp in EveData.MarketGroups)
            {
                if (grp.Name == "Raw Materials" && grp.ParentGroup.Name == "Planetary Materials")
                {
                    materials.AddRange(EveData.GetMarketGroupProductTypes(grp));
                    break;
                }
            }

            // For each raw material, collects the first word of every extractor name that contains
            // the material name. Example: an extractor "Foo Liquid Bar" is matched as "Foo Liquids
            // Bar" and contributes "Foo".
            foreach (var material in materials)
            {
                var planetTypes = new List<string>();

                foreach (var extractor in extractors)
                {
                    string name = extractor.Name;

                    // Rewriting "Liquid" only affects the matching text, while the stored planet
                    // type is still cut from the unmodified extractor name.
                    if (name.Contains("Liquid"))
                        name = name.Replace("Liquid", "Liquids");

                    if (name.Contains(material.Name))
                        planetTypes.Add(extractor.Name.Substring(0, extractor.Name.IndexOf(' ')));
                }

                materialPlanets.Add(material.Name, planetTypes);
            }

            //  Setup UI elements
            treeSchematics.ItemsSource = schematics;

            // Preselects the first advanced schematic so Calculate has something to work on
            // straight away.
            if (advanced.Count > 0)
                btnSchematics.Content = advanced[0];

            // The container for a tree item only exists after the TreeView has generated it, so
            // the expansion is deferred until the tree's Loaded event.
            treeSchematics.Loaded += delegate {
                var container = (TreeViewItem)treeSchematics.ItemContainerGenerator.ContainerFromItem(advancedGroup);
                container.IsExpanded = true;
            };

            txtQuantity.Text = "1";

            treeComponents.ItemsSource = results;
            
            // Binds to the live Values collection; later changes appear after
            // lstMaterials.Items.Refresh.
            lstMaterials.ItemsSource = requiredMaterials.Values;

            cmbRegion.ItemsSource = regions;
            cmbRegion.SelectedItem = priceLookup.Region;

            // These run while loaded is still false, so handlers that test loaded return early and
            // the XAML-defined columns stay as they are.
            radShowProcessedMaterials.IsChecked = true;
            chkAssumeProcessed.IsChecked = true;

            loaded = true;
        }

        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a price lookup is still running.
            if (bw != null)
                return;

            // Outside advanced mode every click starts a fresh calculation; in advanced mode
            // entries accumulate until Clear.
            if (!advancedMode)
            {
                results.Clear();
                normalMaterials.Clear();
                requiredSkills.Clear();
            }

            int amount;
            // Non-numeric, zero or negative input falls back to 1, and the text box is corrected
            // to match.
            if (!int.TryParse(txtQuantity.Text, out amount) || amount < 1)
            {
                amount = 1;

                txtQuantity.Text = "1";
            }

            //  items are PI schematics, POS structures or components of a PI schematic
            var pos = btnSchematics.Content as POSStructure;

            // A structure's materials are split three ways: items produced by a schematic become
            // schematic roots, skills go to requiredSkills, and everything else goes to
            // normalMaterials.
            if (pos != null)
            {
                //  combining in a POS
                foreach (var material in pos.Materials)
                {
                    var scm = FindSchematic(material.RequiredType);

                    if (scm != null)
                    {
                        // Structure inputs scale with the amount. The third argument is the time
                        // per unit, as with a single schematic.
                        var t = new PISchematic(scm, amount*(int) material.Quantity, scm.CycleTime.TotalSeconds/scm.Output[0].Quantity);

                        AddToResults(t);
                    }
                    else if (material.IsSkill())
                    {
                        // Skill values are not multiplied by amount; AddToSkills keeps the highest
                        // value seen for each name.
                        AddToSkills(new Skill(material.RequiredType, (int) material.Quantity));
                    }
                    else
                    {
                        AddToNormalMaterials(new NormalMaterial(material.RequiredType,
                                                                amount*(int) material.Quantity));
                    }
                }
            }
            else
            {
                var s = btnSchematics.Content as PISchematic;

                if (s != null)
                {
                    // A single schematic yields amount units, with the same per-unit time formula
                    // as the structure branch.
                    var t = new PISchematic(s.Schematic, amount, s.Schematic.CycleTime.TotalSeconds/s.Schematic.Output[0].Quantity);

                    AddToResults(t);
                }
            }

            // Rebuilds the whole tree and material list from the updated top-level collections.
            Calculate();
        }

        /// <summary>
        /// Merges by name: a material already listed gets its quantity increased, and the passed
        /// object is discarded.
        /// </summary>
        private void AddToNormalMaterials(NormalMaterial material)
        {
            NormalMaterial existing = null;

            foreach (var m in normalMaterials)
            {
                if (m.Name == material.Name)
                {
                    existing = m;

                    break;
                }
            }

            if (existing != null)
            {
                existing.Quantity += material.Quantity;
            }
            else
            {
                normalMaterials.Add(material);
            }
        }

        /// <summary>
        /// Merges by name and keeps the larger quantity. Example: existing 3 with new 5 becomes 5,
        /// while existing 3 with new 2 stays 3.
        /// </summary>
        private void AddToSkills(Skill skill)
        {
            Skill existing = null;

            foreach (var s in requiredSkills)
            {
                if (s.Name == skill.Name)
                {
                    existing = s;

                    break;
                }
            }

            if (existing != null)
            {
                if (skill.Quantity > existing.Quantity)
                {
                    existing.Quantity = skill.Quantity;
                }
            }
            else
            {
                requiredSkills.Add(skill);
            }
        }

        /// <summary>
        /// Rounds the requested quantity up to whole production cycles, then merges it with a root
        /// of the same name.
        /// </summary>
        private void AddToResults(PISchematic pis)
        {
            PISchematic existing = null;

            foreach (var r in results)
            {
                if (r is PISchematic && r.Name == pis.Name)
                {
                    existing = (PISchematic) r;

                    break;
                }
            }

            // Example: an output of 5 per cycle and a request of 12 give 12 % 5 = 2, so the
            // quantity becomes (12/5 + 1) * 5 = 15. Each addition is rounded separately, so adding
            // 12 twice gives 30.
            if (pis.Quantity%pis.Schematic.Output[0].Quantity > 0)
                pis.Quantity = (pis.Quantity/pis.Schematic.Output[0].Quantity + 1)*pis.Schematic.Output[0].Quantity;

            if (existing != null)
            {
                existing.Quantity += pis.Quantity;
            }
            else
            {
                results.Add(pis);
            }
        }

        #region Price Worker Thread

        /// <summary>
        /// Runs on the worker thread. Every top-level result fetches its prices, and each callback
        /// advances a counter reported against the node total. Example: 2 of 8 gives 25 percent.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var total = CountResults(results);
            var count = 0;

            foreach (var r in results)
            {
                r.GetValueFromMarket(priceLookup, delegate
                {
                    count++;

                    bw.ReportProgress((int) (count/(float) total*100));
                });
            }
        }

        /// <summary>
        /// Counts every node in the tree recursively. Example: one root with two children, one of
        /// which has three children, gives 1 + 2 + 3 = 6.
        /// </summary>
        private int CountResults(IList<PIObject> list)
        {
            var count = list.Count;

            foreach (var l in list)
            {
                count += CountResults(l.Components);
            }

            return count;
        }

        /// <summary>
        /// Runs on the UI thread after the worker finishes. It shows the fetched prices and totals,
        /// and clearing bw last re-enables calculation.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            gridPrices.Visibility = Visibility.Hidden;

            treeComponents.Items.Refresh();

            ShowTotal();

            bw = null;
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar starts indeterminate in Calculate, and the first progress report switches it
            // to a determinate percentage.
            proEveMetrics.IsIndeterminate = false;
            proEveMetrics.Value = e.ProgressPercentage;
        }

        #endregion

        #region PI Schematics Treeview

        /// <summary>
        /// Selecting a group expands it, whereas selecting a schematic or structure puts it on the
        /// picker button and closes the popup.
        /// </summary>
        private void treeSchematics_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The separator already sits in the tree, so it cannot become the button's content.
            if (treeSchematics.SelectedItem is Separator)
                return;

            if (treeSchematics.SelectedItem is PIGroup)
            {
                try
                {
                    // ContainerFromItem returns null for an item whose container has not been
                    // generated; the resulting exception is caught, and the group is left as it
                    // is.
                    var con = (TreeViewItem) treeSchematics.ItemContainerGenerator.ContainerFromItem(
                        treeSchematics.SelectedItem);

                    con.IsExpanded = true;
                }
                catch (NullReferenceException)
                {
                }

                return;
            }

            btnSchematics.Content = treeSchematics.SelectedItem;
            popup.IsOpen = false;
            btnSchematics.IsChecked = false;
        }

        private void btnSchematics_Checked(object sender, RoutedEventArgs e)
        {
            // Places the popup directly under the toggle button, at the button's width.
            popup.PlacementTarget = btnSchematics;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popup.VerticalOffset = btnSchematics.ActualHeight;
            popup.Width = btnSchematics.ActualWidth;
            popup.IsOpen = true;
        }

        private void btnSchematics_Unchecked(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;

            // Focus moves to the Calculate button so the next step is one key press away.
            btnCalculate.Focus();
        }

        #endregion

        #region Materials ListView

        private void chkShowRawMaterials_Checked(object sender, RoutedEventArgs e)
        {
            // The first three columns are assumed to be icon, name and quantity; this swaps them
            // to the raw-material properties of each RequiredMaterial.
            if (!loaded)
                return;

            ((GridView) lstMaterials.View).Columns[0].CellTemplate = (DataTemplate) FindResource("rawIconTemplate");
            ((GridView) lstMaterials.View).Columns[1].DisplayMemberBinding = new Binding("RawMaterial");
            ((GridView) lstMaterials.View).Columns[2].DisplayMemberBinding = new Binding("RawQuantity");

            lstMaterials.Items.Refresh();
        }

        private void chkShowTier1Materials_Checked(object sender, RoutedEventArgs e)
        {
            // Same column swap as the raw view, but bound to the processed-material properties.
            if (!loaded)
                return;

            ((GridView) lstMaterials.View).Columns[0].CellTemplate = (DataTemplate) FindResource("processedIconTemplate");
            ((GridView) lstMaterials.View).Columns[1].DisplayMemberBinding = new Binding("ProcessedMaterial");
            ((GridView) lstMaterials.View).Columns[2].DisplayMemberBinding = new Binding("ProcessedQuantity");

            lstMaterials.Items.Refresh();
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            // Adds the planets column at index 3 and widens the grid column from 230 to 355.
            // Unchecking removes index 3, so this must stay the only column added beyond the first
            // three.
            if (chkShowPlanets.IsChecked.Value)
            {
                ((GridView) lstMaterials.View).Columns.Add(new GridViewColumn
                                                               {
                                                                   Header = "Planets",
                                                                   CellTemplate =
                                                                       (DataTemplate)
                                                                       Resources["planetsTemplate"],
                                                                   Width = 140
                                                               });

                gridMain.ColumnDefinitions[2].Width = new GridLength(355);
            }
            else
            {
                ((GridView) lstMaterials.View).Columns.RemoveAt(3);

                gridMain.ColumnDefinitions[2].Width = new GridLength(230);
            }

            lstMaterials.Items.Refresh();
        }

        #endregion

        #region Process Tree View

        private void treeComponents_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Highlights the material rows fed by the selected node's leaves; non-PIObject rows
            // are ignored.
            var o = treeComponents.SelectedItem as PIObject;

            if (o != null)
            {
                lstMaterials.SelectedItems.Clear();
                SelectMaterials(o);
            }
        }

        #endregion

        #region Misc Event Handling

        private void chkShowValue_Checked(object sender, RoutedEventArgs e)
        {
            // Recalculating either starts a price lookup or hides the cost and value labels,
            // depending on the check box.
            Calculate();
        }

        private void chkShowValue_Unchecked(object sender, RoutedEventArgs e)
        {
            Calculate();
        }

        private void cmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Prices are only fetched again when values are shown and loading has finished.
            if (!loaded || !chkShowValue.IsChecked.Value)
                return;

            Calculate();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The Save button only opens its context menu, and the menu items do the exporting.
            btnSave.ContextMenu.IsOpen = true;
        }

        private void mnuSaveProdGraph_Click(object sender, RoutedEventArgs e)
        {
            // Expands every node first so the image contains the whole tree, and clears the
            // material selection so highlighted rows are not captured.
            ExpandAll();

            lstMaterials.SelectedItems.Clear();

            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter =
                        "PNG Image (*.png)|*.png|GIF Image (*.gif)|*.gif|JPEG Image (*.jpg)|*.jpg|Bitmap Image (*.bmp)|*.bmp|TIFF Image (*.tif)|*.tif|All Files|*.*",
                    FileName = "PI Production Graph",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AddExtension = true,
                    DefaultExt = ".png"
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Any existing file is removed before the new image is written.
                    if (File.Exists(dialog.FileName))
                        File.Delete(dialog.FileName);

                    // Reads the non-public ItemsHost property through reflection to get the panel
                    // that lays out the items, so the image is sized to that panel rather than to
                    // the TreeView control.
                    FrameworkElement target = (Panel) typeof (TreeView).InvokeMember("ItemsHost",
                                                                                     BindingFlags.NonPublic |
                                                                                     BindingFlags.Instance |
                                                                                     BindingFlags.GetProperty, null,
                                                                                     treeComponents, null);

                    SaveVisualToImage(dialog.FileName, target);
                }
            }
            catch (Exception)
            {
                // Any failure, including in the dialog or the reflection call, ends here with a
                // generic message.
                MessageBox.Show("There was a problem saving the image, please try again.", "PICalc", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        

        private void mnuSaveMatsList2_Click(object sender, RoutedEventArgs e)
        {
            // Same export path as the production graph, but it captures the materials list's items
            // panel and does not expand anything.
            lstMaterials.SelectedItems.Clear();

            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter =
                        "PNG Image (*.png)|*.png|GIF Image (*.gif)|*.gif|JPEG Image (*.jpg)|*.jpg|Bitmap Image (*.bmp)|*.bmp|TIFF Image (*.tif)|*.tif|All Files|*.*",
                    FileName = "PI Materials List",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AddExtension = true,
                    DefaultExt = ".png"
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (File.Exists(dialog.FileName))
                        File.Delete(dialog.FileName);

                    FrameworkElement target = (Panel) typeof (ListView).InvokeMember("ItemsHost",
                                                                                     BindingFlags.NonPublic |
                                                                                     BindingFlags.Instance |
                                                                                     BindingFlags.GetProperty, null,
                                                                                     lstMaterials, null);

                    SaveVisualToImage(dialog.FileName, target);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("There was a problem saving the image, please try again.", "PICalc", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Renders at 96 DPI, so one pixel matches one device-independent unit, with the size
        /// truncated to whole pixels. The encoder is chosen by an exact, case-sensitive extension
        /// match, and anything else gets PNG.
        /// </summary>
        private static void SaveVisualToImage(string fileName, FrameworkElement visual)
        {
            var bmp = new RenderTargetBitmap((int) visual.ActualWidth, (int) visual.ActualHeight, 96, 96,
                                             System.Windows.Media.PixelFormats.Pbgra32);

            bmp.Render(visual);

            BitmapEncoder encoder;
            string ext = Path.GetExtension(fileName);

            if (ext == ".bmp")
            {
                encoder = new BmpBitmapEncoder();
            }
            else if (ext == ".jpg")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (ext == ".gif")
            {
                encoder = new GifBitmapEncoder();
            }
            else if (ext == ".tif")
            {
                encoder = new TiffBitmapEncoder();
            }
            else
            {
                encoder = new PngBitmapEncoder();
            }

            encoder.Frames.Add(BitmapFrame.Create(bmp));

            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }

            try
            {
                // Opens the saved file with its default shell handler; the file is already
                // written, so a failure here is ignored.
                Process.Start(fileName);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Writes the CSV to disk and then opens it; any save failure shows the message below.
        /// </summary>
        private void mnuSaveMatsList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "CSV File (*.csv)|*.csv|All Files|*.*",
                    FileName = "PI Materials List",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AddExtension = true,
                    DefaultExt = ".csv"
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (var stream = new StreamWriter(dialog.FileName))
                    {
                        DoCSVExport(stream);
                    }


                    try
                    {
                        Process.Start(dialog.FileName);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch (Exception)
            { 
                MessageBox.Show("There was a problem saving the list, please try again.", "PICalc", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void mnuGoogleDrive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The CSV is built in memory and rewound to the start so the upload reads it from
                // the beginning.
                var ms = new MemoryStream();
                var stream = new StreamWriter(ms);

                DoCSVExport(stream);

                ms.Seek(0, SeekOrigin.Begin);

                var provider = new NativeApplicationClient(GoogleAuthenticationServer.Description,
                    GOOGLE_CLIENT_ID, GOOGLE_CLIENT_SECRET);
                
                // The authenticator calls GetAuthorization to obtain the token state, which may
                // show an interactive dialog.
                var authenticator = new OAuth2Authenticator<NativeApplicationClient>(provider, GetAuthorization);

                var service = new DriveService(authenticator);

                var body = new Google.Apis.Drive.v2.Data.File {Title = "PI Materials List", Description = "PI Materials List", MimeType = "text/csv"};

                var insert = service.Files.Insert(body, ms, "text/csv");

                // Convert asks Drive to turn the CSV into a Drive spreadsheet.
                insert.Convert = true;

                insert.Upload();

                // Closing the StreamWriter also closes the MemoryStream, so it only happens after
                // Upload has read the data.
                stream.Close(); stream.Dispose();
                ms.Dispose();

                var file = insert.ResponseBody;

                // Opens the uploaded document's web link in the default browser.
                Process.Start(file.AlternateLink);
            }
            catch (Exception)
            {
                MessageBox.Show("There was a problem creating the spreadsheet, please try again later.", "PICalc", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                try
                {
                    // Deleting the cached tokens after a failure makes the next attempt authorize
                    // from scratch.
                    File.Delete(SETTINGS_FILE);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes one header row and one row per required material, in dictionary order. Names are
        /// quoted, quantities are unquoted, and planet types share one quoted field with a trailing
        /// space. Example: types X and Y give "X Y ".
        /// </summary>
        private void DoCSVExport(StreamWriter sw)
        {
            var seperator = ",";

            // When the culture uses a comma as its decimal separator, fields are separated by
            // semicolons instead, so spreadsheet programs in that locale split the columns
            // correctly.
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == seperator)
                seperator = ";";

            var downSeperator = " ";

            sw.WriteLine("\"Processed Material\"" + seperator + " \"Quantity\"" + seperator + " \"Raw Material\"" + seperator + " \"Quantity\"" + seperator + " \"Planet Types\"");

            foreach (var m in requiredMaterials.Values)
            {
                sw.Write("\"");
                sw.Write(m.ProcessedMaterial.Name);
                sw.Write("\"" + seperator + " ");
                sw.Write(m.ProcessedQuantity);
                sw.Write(seperator + " \"");
                sw.Write(m.RawMaterial.Name);
                sw.Write("\"" + seperator + " ");
                sw.Write(m.RawQuantity);
                sw.Write(seperator + " \"");

                foreach (var pl in m.PlanetTypes)
                {
                    sw.Write(pl + downSeperator);
                }

                sw.WriteLine("\"");
            }

            sw.Flush();
        }

        private static IAuthorizationState GetAuthorization(NativeApplicationClient arg)
        {
            // First tries the cached state, treating any read error as no cache. Otherwise it runs
            // the interactive out-of-band flow and saves the result, ignoring write errors so the
            // current session can still upload.
            IAuthorizationState state = null;

            try
            {
                if (File.Exists(SETTINGS_FILE))
                {
                    using (var stream = File.OpenText(SETTINGS_FILE))
                    {
                        state = ReadAuthorizationState(stream);

                        stream.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            if (state == null)
            {
                // Requests only the Drive file scope.
                state = new AuthorizationState(new[] {DriveService.Scopes.DriveFile.GetStringValue()});
                state.Callback = new Uri(NativeApplicationClient.OutOfBandCallbackUrl);

                var authUri = arg.RequestUserAuthorization(state);
                
                // The GoogleDrive dialog shows the authorization page and exposes the code it
                // obtains as AuthCode.
                var dialog = new GoogleDrive(authUri.ToString());

                dialog.ShowDialog();

                var authCode = dialog.AuthCode;
                
                // Exchanges the code for access and refresh tokens stored in the returned state.
                state = arg.ProcessUserAuthorization(authCode, state);

                try
                {
                    using (var stream = File.CreateText(SETTINGS_FILE))
                    {
                        WriteAuthorizationState(stream, state);

                        stream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            
            return state;
        }

        private static IAuthorizationState ReadAuthorizationState(TextReader reader)
        {
            // The expected layout is six lines: header, access token, refresh token, issue ticks,
            // expiry ticks and space-separated scopes. A wrong header returns null, and lines past
            // the end read as null.
            if (reader.ReadLine() != SETTINGS_HEADER)
                return null;

            var accessToken = reader.ReadLine();
            var refreshToken = reader.ReadLine();
            var issued = ReadDate(reader.ReadLine());
            var expires = ReadDate(reader.ReadLine());
            var scopes = reader.ReadLine() ?? string.Empty;

            // A file with neither token is treated as having no cached authorization.
            if (string.IsNullOrEmpty(accessToken) && string.IsNullOrEmpty(refreshToken))
                return null;

            // Empty scope entries are dropped, so an empty or missing scope line gives no scopes.
            var state = new AuthorizationState(scopes.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries));

            state.Callback = new Uri(NativeApplicationClient.OutOfBandCallbackUrl);
            state.AccessToken = accessToken;
            state.RefreshToken = refreshToken;
            state.AccessTokenIssueDateUtc = issued;
            state.AccessTokenExpirationUtc = expires;

            return state;
        }

        /// <summary>
        /// Must write lines in the same order that ReadAuthorizationState reads them.
        /// </summary>
        private static void WriteAuthorizationState(TextWriter writer, IAuthorizationState state)
        {
            writer.WriteLine(SETTINGS_HEADER);
            writer.WriteLine(state.AccessToken);
            writer.WriteLine(state.RefreshToken);
            writer.WriteLine(WriteDate(state.AccessTokenIssueDateUtc));
            writer.WriteLine(WriteDate(state.AccessTokenExpirationUtc));
            writer.WriteLine(state.Scope != null ? string.Join(" ", state.Scope) : string.Empty);
        }

        /// <summary>
        /// Parses invariant-culture ticks and accepts only values within DateTime's range, marking
        /// the result UTC. Empty or invalid text gives null; for example, "0" gives
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime? ReadDate(string value)
        {
            long ticks;

            if (long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ticks)
                && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                return new DateTime(ticks, DateTimeKind.Utc);

            return null;
        }

        /// <summary>
        /// A missing date is written as an empty line, which ReadDate turns back into null.
        /// </summary>
        private static string WriteDate(DateTime? value)
        {
            return value.HasValue ? value.Value.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        }

        #endregion

        #region Expand/Collapse

        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            ExpandAll();
        }

        private void btnCollapse_Click(object sender, RoutedEventArgs e)
        {
            CollapseAll();
        }

        #endregion

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Shows the help window modally.
            var h = new Help();

            h.ShowDialog();
        }

        private void chkShowSkills_Click_1(object sender, RoutedEventArgs e)
        {
            // Recalculating rebuilds the trailing rows of results, so the skills section appears
            // or disappears.
            Calculate();
        }

        private void chkShowNormalMaterials_Click_1(object sender, RoutedEventArgs e)
        {
            // Recalculating rebuilds the trailing rows of results, so the normal-materials section
            // appears or disappears.
            Calculate();
        }

        private void CheckBox_Click_2(object sender, RoutedEventArgs e)
        {
            Calculate();
        }

        private void chkAdvanced_Checked_1(object sender, RoutedEventArgs e)
        {
            // Switching mode keeps the existing results; only the button label and the Clear
            // button's visibility change.
            advancedMode = chkAdvanced.IsChecked.Value;

            btnCalculate.Content = advancedMode ? "Add" : "Calculate";

            if (advancedMode)
            {
                btnClear.Visibility = Visibility.Visible;
            }
            else
            {
                btnClear.Visibility = Visibility.Hidden;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // As with the Calculate button, the click is ignored while a price lookup is still
            // enumerating results on another thread.
            if (bw != null)
                return;

            // Empties all three top-level collections, and Calculate then refreshes the views to
            // show nothing.
            results.Clear();
            normalMaterials.Clear();
            requiredSkills.Clear();

            Calculate();
        }

        #region Calculate required materials

        private void Calculate()
        {
            // Skipped while prices are being fetched, because the worker is still walking results.
            if (bw != null)
                return;

            //  Build up our new material set
            requiredMaterials.Clear();

            var del = new List<PIObject>();

            // Each schematic root has its components cleared and rebuilt. Other entries are
            // separators, normal materials and skills from the previous run, and they are removed
            // after the loop because a List cannot be modified while it is enumerated.
            foreach (var result in results)
            {
                var pis = result as PISchematic;
                if (pis != null)
                {
                    pis.Clear();

                    foreach (var item in pis.Schematic.Input)
                    {
                        var scm = FindSchematic(item.Type);

                        // The input amount is the input quantity times the number of cycles.
                        // Example: 15 units at 5 per cycle gives 3 cycles, so an input of 10 per
                        // cycle needs 30.
                        Calculate(item.Quantity*(pis.Quantity/pis.Schematic.Output[0].Quantity), pis, item, scm);
                    }

                    continue;
                }

                del.Add(result);
            }

            foreach (var d in del)
            {
                results.Remove(d);
            }

            // Normal materials and skills are appended again after a SeparatorObject, and only
            // when their check boxes are ticked.
            if (chkShowNormalMaterials.IsChecked.Value && normalMaterials.Count > 0)
            {
                results.Add(new SeparatorObject());

                foreach (var m in normalMaterials)
                {
                    results.Add(m);
                }
            }

            if (chkShowSkills.IsChecked.Value && requiredSkills.Count > 0)
            {
                results.Add(new SeparatorObject());

                foreach (var s in requiredSkills)
                {
                    results.Add(s);
                }
            }

            // Totals are shown immediately and shown again by bw_RunWorkerCompleted once prices
            // arrive.
            ShowTotal();

            if (chkShowValue.IsChecked.Value)
            {
                proEveMetrics.IsIndeterminate = true;
                gridPrices.Visibility = Visibility.Visible;

                // The region is read from the combo box on every run.
                priceLookup.Region = (Region) cmbRegion.SelectedItem;

                bw = new BackgroundWorker
                         {
                             WorkerReportsProgress = true
                         };


                bw.ProgressChanged += bw_ProgressChanged;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.DoWork += bw_DoWork;
                bw.RunWorkerAsync();
            }

            // Plain Lists raise no change notifications, so both views must be refreshed by hand.
            treeComponents.Items.Refresh();
            lstMaterials.Items.Refresh();
        }

        /// <summary>
        /// Adds a node for the item with count units and per-unit time under parent, then walks its
        /// schematic's inputs. Inputs made by another schematic recurse, and the rest are raw
        /// materials recorded in requiredMaterials.
        /// </summary>
        private void Calculate(int count, PIObject parent, ResourceSet item, Schematic scm)
        {
            //  Add build node
            var prod = new PIProduct(item.Type, count, scm.CycleTime.TotalSeconds / scm.Output[0].Quantity);

            parent.Components.Add(prod);

            //  For each component check if shematic or normal manufactuer            
            foreach (var component in scm.Input)
            {
                var s = FindSchematic(component.Type);

                if (s == null)
                {
                    //  this is a normal component store it
                    string material = item.Type.Name;

                    // Entries are keyed by the processed item's name, and both quantities start at
                    // zero before being accumulated.
                    if (!requiredMaterials.ContainsKey(material))
                    {
                        requiredMaterials.Add(material, new RequiredMaterial(item.Type, 0, component.Type, 0, GetPlanetTypes(component.Type)));
                    }

                    requiredMaterials[material].ProcessedQuantity += count;
                    // Example: prod.Quantity 40 with 20 per cycle is 2 cycles, so a raw input of
                    // 3000 adds 6000.
                    requiredMaterials[material].RawQuantity += (component.Quantity * (prod.Quantity / scm.Output[0].Quantity));

                    if(chkAssumeProcessed.IsChecked.Value)
                    {
                        // With assume-processed ticked, nodes whose inputs are raw contribute no
                        // time, as if they were already on hand.
                        prod.ClearTime();
                    }
                }
                else
                {
                    Calculate(component.Quantity*(prod.Quantity/scm.Output[0].Quantity), prod, component, s);
                }
            }
        }

        private string[] GetPlanetTypes(ProductType item)
        {
            // Returns a new array copied from the map, or an empty array for a material with no
            // known planet types.
            if (materialPlanets.ContainsKey(item.Name))
                return materialPlanets[item.Name].ToArray();

            return new string[0];
        }

        #endregion

        #region Summary
        
        /// <summary>
        /// Shows the summed time of the top-level results and, when values are shown, their cost
        /// and value rounded to thousands; otherwise it hides those two labels.
        /// </summary>
        private void ShowTotal()
        {
            var sb = new StringBuilder();

            sb.Append("Manufacturing Time:");
            sb.AppendLine();

            var timeSpan = TimeSpan.Zero;

            foreach (var r in results)
            {
                timeSpan += r.Time;
            }

            sb.Append(timeStringConvert.Convert(timeSpan, null, null, null));


            lblTime.Text = sb.ToString();
            lblTime.Visibility = Visibility.Visible;
            
            if (chkShowValue.IsChecked.Value)
            {
                double cost = 0.0;
                double sell = 0.0;

                foreach (var r in results)
                {
                    cost += r.Cost;
                    sell += r.Value;
                }

                // Math.Round rounds midpoints to even. Example: 1,234,567.8 becomes 1,235,000, and
                // 2,500 becomes 2,000.
                cost = (Math.Round(cost / 1000, 0) * 1000);
                sell = (Math.Round(sell / 1000, 0) * 1000);

                sb.Clear();
                sb.Append("Value of completed items: ");
                // "#,0" inserts the current culture's group separator and drops decimals.
                sb.Append(sell.ToString("#,0 ISK"));

                lblValue.Text = sb.ToString();

                sb.Clear();
                sb.Append("Cost of materials: ");
                sb.Append(cost.ToString("#,0 ISK"));

                lblCost.Text = sb.ToString();
                lblCost.Visibility = Visibility.Visible;
                lblValue.Visibility = Visibility.Visible;
            }
            else
            {
                lblCost.Visibility = Visibility.Hidden;
                lblValue.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Selection

        //  Finds raw material to select
        private void SelectMaterials(PIObject pio)
        {
            // Only leaves are matched, by name, against requiredMaterials keys. Leaves are the
            // processed items whose inputs are all raw, so each selects its material row.
            if (pio.Components == null || pio.Components.Count == 0)
            {
                if (requiredMaterials.ContainsKey(pio.Name))
                {
                    lstMaterials.SelectedItems.Add(requiredMaterials[pio.Name]);
                    return;
                }
            }
            else
            {
                foreach (var p in pio.Components)
                {
                    SelectMaterials(p);
                }
            }
        }

        #endregion

        #region Expand/Collapse TreeView

        /// <summary>
        /// Linear search for the first schematic whose first output is the given type; null means
        /// the type is raw and not produced by any schematic.
        /// </summary>
        private Schematic FindSchematic(ProductType productType)
        {
            foreach (var s in EveData.Schematics)
            {
                if (s.Output.Count > 0 && s.Output[0].Type == productType)
                    return s;
            }

            return null;
        }

        /// <summary>
        /// Sets IsExpanded on the data objects and refreshes so the containers pick up the change,
        /// then deselects the first row.
        /// </summary>
        private void ExpandAll()
        {
            if (results.Count == 0)
                return;

            foreach (var result in results)
            {
                SetExpanded(result, true);
            }

            treeComponents.Items.Refresh();

            var container = (TreeViewItem)treeComponents.ItemContainerGenerator.ContainerFromIndex(0);

            container.IsSelected = false;
        }

        private void CollapseAll()
        {
            if (results.Count == 0)
                return;

            foreach (var result in results)
            {
                SetExpanded(result, false);
            }

            treeComponents.Items.Refresh();

            var container = (TreeViewItem)treeComponents.ItemContainerGenerator.ContainerFromIndex(0);

            container.IsSelected = false;
        }

        /// <summary>
        /// Only nodes with children are touched, and leaves keep their current state.
        /// </summary>
        private static void SetExpanded(PIObject item, Boolean expanded)
        {
            if (item.Components.Count > 0)
            {
                item.IsExpanded = expanded;

                foreach (var child in item.Components)
                {
                    SetExpanded(child, expanded);
                }
            }
        }

        #endregion

        #region Quantity textbox edit

        private void txtQuantity_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Losing focus ends editing; the text is only parsed when Calculate is clicked.
            EndEditQuantity();
        }

        private void EndEditQuantity()
        {
            // Swaps the edit box back to the label and returns focus to the Calculate button.
            txtQuantity.Visibility = Visibility.Collapsed;
            lblQuantity.Visibility = Visibility.Visible;

            btnCalculate.Focus();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Shows the edit box in place of the label with its text selected, so typing replaces
            // the old value.
            txtQuantity.Visibility = Visibility.Visible;
            lblQuantity.Visibility = Visibility.Collapsed;

            txtQuantity.Focus();
            txtQuantity.SelectAll();
        }

        private void txtQuantity_KeyUp_1(object sender, KeyEventArgs e)
        {
            // Return ends editing, the same as losing focus.
            if (e.Key == Key.Return)
                EndEditQuantity();
        }

        #endregion

        private void txtQuantity_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Handles keyboard focus loss in the same way as logical focus loss.
            EndEditQuantity();
        }

        #region Glass

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Runs once the window handle exists, extending the glass 8 units at the sides, 55 at
            // the top and 60 at the bottom.
            GlassHelper.ExtendGlassFrame(this, new Thickness(8, 55, 8, 60));
        }

        #endregion
    }
}
