/*
 * Backs a dialog for editing a display layout: a grid of rows and columns in which each cell holds
 * an electrode taken from an MEA layout or is left empty. The grid itself lives in a
 * DisplayLayoutViewModel, and it is first filled either from the given DisplayLayoutSettings or,
 * when those are missing or invalid, sized from the MEA layout and left empty. Layouts are stored
 * as XML files in LayoutDirectory. The selection list holds the files whose header MeaID matches
 * the current MEA, plus one fixed entry for an empty layout, and choosing an entry through
 * SelectedDisplayLayout loads that file into the grid. The constructors must set
 * MultiwellLayoutViewModel, the settings and LayoutDirectory before InitializeCommands runs,
 * because it reads all three.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Branelor.MeaConfigurations;
using BranelorUserControls;
using BranelorUserControls.DisplayLayoutControl;
using WpfTools.MVVM;
using Tools = Branelor.Tools;

namespace AlnoTra.SysaLio.DisplayLayout
{
    public class DlgDisplayLayoutViewModel : ViewModelBase
    {
        /// <summary>
        /// Electrode picked with the channel buttons; OnLayoutButtonSelected sets it.
        /// </summary>
        private MeaElectrode _currentElectrode;
        /// <summary>
        /// When non-null and Valid, these settings seed the grid in InitializeCommands; the
        /// parameterless constructor leaves this null.
        /// </summary>
        private DisplayLayoutSettings _dlSettings;
        /// <summary>
        /// Backing field that is sometimes written directly, so that the selection changes without
        /// the setter reloading the grid through OpenDisplayLayout.
        /// </summary>
        private NamesTuple _selectedDisplayLayout;
        /// <summary>
        /// Captured once at construction; Validate accepts only files whose header MeaID equals it,
        /// and WriteDisplayLayout writes it into each saved file.
        /// </summary>
        private string _meaID;
        private string _arrayTypeName;

        /// <summary>
        /// Settings, CompleteLayout and LayoutDirectory stay null here, so InitializeCommands takes
        /// its branch for missing settings.
        /// </summary>
        public DlgDisplayLayoutViewModel()
        {
            MultiwellLayoutViewModel = new MultiwellLayoutViewModel();
            _meaID = MultiwellLayoutViewModel.GetMeaLayout().MeaID;
            _arrayTypeName = MultiwellLayoutViewModel.GetMeaLayout().ArrayTypeName;

            InitializeCommands();
        }

        /// <summary>
        /// The IDs come from the caller's view model, but a separate MultiwellLayoutViewModel is
        /// built and shown, so changes in this dialog stay out of the caller's button panel.
        /// </summary>
        public DlgDisplayLayoutViewModel(MultiwellLayoutViewModel multiwellLayoutViewModel, MeaLayout meaLayout, DisplayLayoutSettings dlSettings, string layoutDirectory)
        {
            _meaID = multiwellLayoutViewModel.GetMeaLayout().MeaID;
            _arrayTypeName = multiwellLayoutViewModel.GetMeaLayout().ArrayTypeName;

            CompleteLayout = meaLayout;
            MultiwellLayoutViewModel = new MultiwellLayoutViewModel();
            // Copying the selected array index keeps InitializeCommands, CmdCopyMeaLayout and
            // CreateNewMeaElectrode working on the same array as the caller.
            MultiwellLayoutViewModel.SetSelectedArrayIndex(multiwellLayoutViewModel.GetSelectedArrayIndex());
            // With several arrays only the selected array's sub-layout is shown; a single-array
            // layout is shown whole, with every button starting as Unused.
            if (multiwellLayoutViewModel.GetMeaLayout().GetNumberOfArrays() > 1)
            {
                MultiwellLayoutViewModel.InitializeLayoutForDisplayLayout(MeaLayout.GetMeaLayoutForArray(multiwellLayoutViewModel.GetSelectedArrayIndex(), multiwellLayoutViewModel.GetMeaLayout()), ButtonPanelViewModel.EnButtonPanelType.Channel);
            }
            else
            {
                MultiwellLayoutViewModel.InitializeLayout(false, multiwellLayoutViewModel.GetMeaLayout(), new MultiwellLayoutSettings(), ButtonPanelViewModel.EnButtonPanelType.Channel, ButtonPanelItem.EnMeaButtonState.Unused);
            }
            // Both values must be in place before InitializeCommands, which builds the grid from
            // _dlSettings and lists the files in LayoutDirectory.
            _dlSettings = dlSettings;
            LayoutDirectory = layoutDirectory;

            InitializeCommands();
            // Pressing a channel button updates CurrentElectrode through OnLayoutButtonSelected.
            MultiwellLayoutViewModel.EvtChannelButtonChanged += OnLayoutButtonSelected;
        }

        /// <summary>
        /// Besides creating the commands, builds the grid, fills the list of stored layouts and
        /// sets the initial selection to the empty-layout entry.
        /// </summary>
        private void InitializeCommands()
        {
            // Valid settings: the grid gets the settings' size and each item's electrode is
            // resolved against the array currently shown.
            if (_dlSettings != null && _dlSettings.Valid)
            {
                DisplayLayoutViewModel = new DisplayLayoutViewModel(_dlSettings);
                DisplayLayoutRows = _dlSettings.Rows;
                DisplayLayoutColumns = _dlSettings.Columns;

                var electrodes = new List<MeaElectrode>();

                MeaLayout meaLayoutForArray;
                if (MultiwellLayoutViewModel.GetMeaLayout().GetNumberOfArrays() > 1)
                {
                    meaLayoutForArray = MeaLayout.GetMeaLayoutForArray(MultiwellLayoutViewModel.GetSelectedArrayIndex(), MultiwellLayoutViewModel.GetMeaLayout());
                }
                else
                {
                    meaLayoutForArray = MultiwellLayoutViewModel.GetMeaLayout();
                }
                foreach (var dli in _dlSettings.DisplayLayoutItems)
                {
                    // ElectrodeID -1 marks an empty cell; such items are skipped here and
                    // CreateDisplayLayoutFormElectrodeList fills their positions with empty items.
                    if (dli.ElectrodeID != -1)
                    {
                        var me = CreateNewMeaElectrode(meaLayoutForArray, dli);
                        electrodes.Add(me);
                    }
                }
                CreateDisplayLayoutFormElectrodeList(electrodes);

                AvailableDisplayLayouts = new ObservableCollection<NamesTuple>();
                FillDisplayLayoutComboBoxList();
                var emptyLayout = new NamesTuple(EMPTY_LAYOUT_NAME);
                AvailableDisplayLayouts.Add(emptyLayout);
                // The field is set without the property so that the grid just built from the
                // settings is kept.
                _selectedDisplayLayout = emptyLayout;
                OnChanged(nameof(SelectedDisplayLayout));
            }
            else
            {
                // Missing or invalid settings: the grid takes the MEA layout's row and column
                // counts, which must be set before any builder runs, since the builders loop over
                // DisplayLayoutRows and DisplayLayoutColumns.
                DisplayLayoutViewModel = new DisplayLayoutViewModel(_dlSettings);
                var rows = MultiwellLayoutViewModel.LayoutRows;
                DisplayLayoutRows = rows;
                DisplayLayoutColumns = MultiwellLayoutViewModel.LayoutColumns;
                CreateNewDisplayLayoutElectrodeList(MeaLayout.GetMeaLayoutForArray(0, MultiwellLayoutViewModel.GetMeaLayout()), 0);

                CreateEmptyDisplayLayout();
                AvailableDisplayLayouts = new ObservableCollection<NamesTuple>();
                FillDisplayLayoutComboBoxList();
                var emptyLayout = new NamesTuple(EMPTY_LAYOUT_NAME);
                AvailableDisplayLayouts.Add(emptyLayout);
                // Going through the property calls OpenDisplayLayout, which, for the empty-layout
                // name, clears the grid again at its current size.
                SelectedDisplayLayout = emptyLayout;
            }

            // Resizes the grid to the MEA layout and fills it cell by cell. It uses CompleteLayout
            // and the selected array when a full layout was passed in; otherwise it uses array 0
            // of the layout shown.
            CmdCopyMeaLayout = new ActionCommand(
                obj =>
                {
                    DisplayLayoutRows = MultiwellLayoutViewModel.LayoutRows;
                    DisplayLayoutColumns = MultiwellLayoutViewModel.LayoutColumns;
                    if (CompleteLayout != null)
                    {
                        CreateNewDisplayLayoutElectrodeList(CompleteLayout, MultiwellLayoutViewModel.GetSelectedArrayIndex());
                    }
                    else
                    {
                        CreateNewDisplayLayoutElectrodeList(MultiwellLayoutViewModel.GetMeaLayout(), 0);
                    }
                },
                arg => true);

            CmdClearDisplayLayout = new ActionCommand(
                obj => CreateEmptyDisplayLayout(),
                arg => true);

            CmdSaveDisplayLayout = new ActionCommand(
                obj =>
                {
                    // The empty-layout entry cannot be saved under its own name. CanExecute
                    // already rules it out, and this check also covers Execute being called
                    // directly.
                    if (SelectedDisplayLayout.Name == EMPTY_LAYOUT_NAME)
                    {
                        MessageBox.Show("The selected name for the compound list can not be empty");
                        return;
                    }

                    var resultTuple = SaveDisplayLayout(SelectedDisplayLayout);
                    if (!resultTuple.IsOK())
                    {
                        MessageBox.Show(resultTuple.Message);
                    }
                },
                arg => SelectedDisplayLayout.Name != string.Empty && SelectedDisplayLayout.Name != EMPTY_LAYOUT_NAME);

            // Opens a modal dialog for a name and saves only when the dialog returns true; the
            // entered file name becomes the new layout's NamesTuple.
            CmdSaveDisplayLayoutAs = new ActionCommand(
                obj =>
                {
                    var dialog = new DlgSaveDisplayLayoutAs();
                    var vm = new DlgSaveDisplayLayoutAsViewModel();
                    dialog.DataContext = vm;
                    var result = dialog.ShowDialog();
                    if (result == true)
                    {
                        var layoutName = new NamesTuple(vm.Filename);
                        var resultTuple = SaveDisplayLayout(layoutName);
                        if (!resultTuple.IsOK())
                        {
                            MessageBox.Show(resultTuple.Message);
                        }
                    }
                },
                arg => true);
        }

        public ICommand CmdCopyMeaLayout { get; set; }

        public ICommand CmdClearDisplayLayout { get; set; }

        public ICommand CmdSaveDisplayLayout { get; set; }

        public ICommand CmdSaveDisplayLayoutAs { get; set; }

        public ICommand CmdLoadDisplayLayout { get; set; }

        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }

        public DisplayLayoutViewModel DisplayLayoutViewModel { get; set; }

        public string LayoutDirectory { get; set; }

        /// <summary>
        /// Raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public MeaElectrode CurrentElectrode
        {
            get => _currentElectrode;
            set
            {
                _currentElectrode = value; 
                OnChanged(nameof(CurrentElectrode));
            }
        }

        /// <summary>
        /// Forwards to DisplayLayoutViewModel, so that object must exist before this is read or
        /// set; every grid builder reads this value to size its loops.
        /// </summary>
        public int DisplayLayoutRows
        {
            get => DisplayLayoutViewModel.Rows;
            set
            {
                DisplayLayoutViewModel.Rows = value; OnChanged(nameof(DisplayLayoutRows));
            }
        }

        public int DisplayLayoutColumns
        {
            get => DisplayLayoutViewModel.Columns;
            set
            {
                DisplayLayoutViewModel.Columns = value; OnChanged(nameof(DisplayLayoutColumns));
            }
        }


        public ObservableCollection<NamesTuple> AvailableDisplayLayouts { get; set; }

        /// <summary>
        /// Setting this loads the chosen layout into the grid at once, or clears the grid for the
        /// empty-layout entry.
        /// </summary>
        public NamesTuple SelectedDisplayLayout
        {
            get => _selectedDisplayLayout;
            set
            {
                _selectedDisplayLayout = value;
                OnChanged(nameof(SelectedDisplayLayout));
                OpenDisplayLayout(_selectedDisplayLayout);
            }
        }

        /// <summary>
        /// If the directory is missing, a message is shown and the list is left as it was, which
        /// right after InitializeCommands means empty.
        /// </summary>
        private void FillDisplayLayoutComboBoxList()
        {
            var di = new DirectoryInfo(LayoutDirectory);
            var result = di.Exists
                ? Tools.ResultTuple.CreateOkTuple()
                : Tools.ResultTuple.CreateFailTuple($"Directory does not exist: {LayoutDirectory}");
            if (result.IsOK())
            {
                ReadSetFiles(di);
            }
            else
            {
                MessageBox.Show(result.Message);
            }
        }

        /// <summary>
        /// Rebuilds AvailableDisplayLayouts from scratch, adding one entry per matching file that
        /// passes Validate.
        /// </summary>
        private void ReadSetFiles(DirectoryInfo di)
        {
            AvailableDisplayLayouts.Clear();
            // The wildcard search can also return files whose extension only begins with the given
            // one, so the exact, case-sensitive comparison below drops those; for instance, an
            // upper-case extension is skipped as well.
            var files = di.GetFiles("*." + DisplayLayoutSettings.FileExtension);
            foreach (var file in files)
            {
                if (file.Extension != $".{DisplayLayoutSettings.FileExtension}")
                {
                    continue;
                }

                // Files that cannot be parsed, that lack a header, or that belong to another MEA
                // are skipped without a message.
                var resultTuple = Validate(file.FullName, out var displayLayoutName);
                if (!resultTuple.IsOK())
                {
                    continue;
                }

                AvailableDisplayLayouts.Add(new NamesTuple(displayLayoutName));
            }
        }

        /// <summary>
        /// The name is taken from the header before the MeaID check, so it may be filled even when
        /// the result is a failure. A missing DisplayLayoutName or MeaID element makes .Value throw
        /// NullReferenceException, which becomes a failure result.
        /// </summary>
        private Tools.ResultTuple Validate(string fullName, out string displayLayoutName)
        {
            var resultTuple = Tools.ResultTuple.CreateFailTuple(string.Empty);
            displayLayoutName = string.Empty;
            // A file that cannot be loaded gives no root and is reported as a failure.
            if (LoadRoot(fullName) is { } root)
            {
                try
                {
                    if (root.Element("Header") is { } header)
                    {
                        if (header.Element("DisplayLayoutName")!.Value is { } tmp)
                        {
                            displayLayoutName = tmp;
                        }
                        if (header.Element("MeaID")!.Value == _meaID)
                        {
                            resultTuple = Tools.ResultTuple.CreateOkTuple();
                        }
                        else
                        {
                            resultTuple = Tools.ResultTuple.CreateFailTuple("incompatible MEA ID");
                        }
                    }
                    else
                    {
                        resultTuple = Tools.ResultTuple.CreateFailTuple($"header not found");
                    }
                }
                catch (NullReferenceException ex)
                {
                    resultTuple = Tools.ResultTuple.CreateFailTuple(ex.Message);
                }
            }
            else
            {
                resultTuple = Tools.ResultTuple.CreateFailTuple("root not found");
            }

            return resultTuple;
        }

        /// <summary>
        /// Any exception while loading, such as a missing file or malformed XML, gives null instead
        /// of propagating.
        /// </summary>
        private static XElement LoadRoot(string fullName)
        {
            try
            {
                return XDocument.Load(fullName).Root;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For a stored layout, the path is LayoutDirectory plus the entry's Filename, with the
        /// extension forced to the layout extension. On a failed read a message is shown and the
        /// grid is left unchanged.
        /// </summary>
        private void OpenDisplayLayout(NamesTuple layoutName)
        {
            if (layoutName.Name == EMPTY_LAYOUT_NAME)
            {
                CreateEmptyDisplayLayout();
            }
            else
            {
                var pathFileName = Path.Combine(LayoutDirectory, layoutName.Filename);
                pathFileName = Path.ChangeExtension(pathFileName, DisplayLayoutSettings.FileExtension);
                var resultTuple = ReadDisplayLayout(pathFileName, out var electrodes, out var rows, out var columns);
                if (resultTuple.IsOK())
                {
                    // Rows and columns must be set before the grid is rebuilt, because
                    // CreateDisplayLayoutFormElectrodeList loops over these values.
                    DisplayLayoutRows = rows;
                    DisplayLayoutColumns = columns;
                    CreateDisplayLayoutFormElectrodeList(electrodes);
                }
                else
                {
                    MessageBox.Show(resultTuple.Message);
                }
            }
        }

        /// <summary>
        /// The out values start as an empty list and a 1×1 size, so callers get defined values on
        /// failure. A missing LayoutInfo or size element gives the structure-error message, while
        /// parse errors in the numbers, IO errors and XML errors land in the outer catch with only
        /// the exception message.
        /// </summary>
        private Tools.ResultTuple ReadDisplayLayout(string pathFileName, out List<MeaElectrode> electrodes, out int rows, out int columns)
        {
            electrodes = new List<MeaElectrode>();
            rows = 1;
            columns = 1;
            Tools.ResultTuple resultTuple;
            try
            {
                if (XDocument.Load(pathFileName).Root is { } root)
                {
                    try
                    {
                        var lowLayoutInfo = root.Element("LayoutInfo");
                        rows = int.Parse(lowLayoutInfo!.Element("DisplayLayoutRows")!.Value);
                        columns = int.Parse(lowLayoutInfo.Element("DisplayLayoutColumns")!.Value);

                        foreach (var xmlElectrode in root.Elements("Electrodes").Elements("Electrode"))
                        {
                            var electrode = new MeaElectrode();
                            electrode.ReadXml(xmlElectrode);
                            electrode.SetHardwareID(electrode.ID);
                            electrodes.Add(electrode);
                        }
                        resultTuple = Tools.ResultTuple.CreateOkTuple();
                    }
                    catch (NullReferenceException ex)
                    {
                        resultTuple = Tools.ResultTuple.CreateFailTuple($"Error in layout file structure: {ex.Message}");
                    }
                }
                else
                {
                    resultTuple = Tools.ResultTuple.CreateFailTuple("Root element not found");
                }
            }
            catch (Exception ex)
            {
                resultTuple = Tools.ResultTuple.CreateFailTuple(ex.Message);
            }

            return resultTuple;
        }

        /// <summary>
        /// Writes the three sections that ReadDisplayLayout and Validate read back: Header with
        /// Version, DisplayLayoutName, MeaID and ArrayTypeName; LayoutInfo with the grid size; and
        /// Electrodes with one entry per grid item.
        /// </summary>
        private void WriteDisplayLayout(string fileName)
        {
            var electrodesToBeDisplayed = CreateNewMeaElectrodeList();

            var root = new XElement("BranelorDisplayLayout");
            var xDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root);

            var rootElement = xDoc.Root;
            var headerElement = new XElement("Header");
            headerElement.Add(new XElement("Version", "1"));
            // The name comes from the current selection, turned into text through its string form;
            // for a new name, SaveDisplayLayout sets the selection before this runs.
            headerElement.Add(new XElement("DisplayLayoutName", _selectedDisplayLayout));
            headerElement.Add(new XElement("MeaID", _meaID));
            headerElement.Add(new XElement("ArrayTypeName", _arrayTypeName));
            rootElement!.Add(headerElement);

            var layoutInfoElement = new XElement("LayoutInfo");
            layoutInfoElement.Add(new XElement("DisplayLayoutRows", DisplayLayoutRows));
            layoutInfoElement.Add(new XElement("DisplayLayoutColumns", DisplayLayoutColumns));
            rootElement.Add(layoutInfoElement);

            var electrodesElement = new XElement("Electrodes");
            foreach (var electrode in electrodesToBeDisplayed)
            {
                electrodesElement.Add(electrode.GetXml());
            }

            rootElement.Add(electrodesElement);

            // The writer is disposed in finally so the file is released even when writing fails;
            // the exception itself still reaches SaveDisplayLayout, which reports it.
            var xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.IndentChars = new string(' ', 4);
            var xmlWriter = XmlWriter.Create(fileName, xws);
            try
            {
                xDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
            finally
            {
                xmlWriter.Dispose();
            }
        }
        /// <summary>
        /// Produces one electrode per grid item, in the grid's order, resolved against the MEA
        /// layout currently shown.
        /// </summary>
        private List<MeaElectrode> CreateNewMeaElectrodeList()
        {
            var meaLayout = new MeaLayout { FileDate = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") };
            var layoutItems = DisplayLayoutViewModel.GetLayoutItems();
            var backgroundLayout = MultiwellLayoutViewModel.GetMeaLayout();
            var electrodesToBeDisplayed = new List<MeaElectrode>();
            foreach (var item in layoutItems)
            {
                var newItem = CreateNewMeaElectrode(backgroundLayout, item);
                electrodesToBeDisplayed.Add(newItem);
            }

            return electrodesToBeDisplayed;
        }
        /// <summary>
        /// A HardwareID of -1 means the item carries only an electrode ID, which is then mapped to
        /// a hardware ID through CompleteLayout for the selected array, so that path needs
        /// CompleteLayout to be set. The source electrode comes from CompleteLayout when present,
        /// otherwise from the given layout, and the new electrode gets the item's row and column.
        /// </summary>
        private MeaElectrode CreateNewMeaElectrode(MeaLayout meaLayout, DisplayLayoutItem dli)
        {
            int hwID;
            if (dli.HardwareID == -1)
            {
                hwID = CompleteLayout.GetHardwareID(MultiwellLayoutViewModel.GetSelectedArrayIndex(), dli.ElectrodeID);
            }
            else
            {
                hwID = dli.HardwareID;
            }

            var electrode = CompleteLayout != null ? CompleteLayout.GetElectrodeFromHardwareID(hwID) : meaLayout.GetElectrodeFromHardwareID(hwID);
            var newElectrode = new MeaElectrode(electrode);
            newElectrode.SetGridPosition(dli.Row, dli.Column);

            return newElectrode;
        }
        /// <summary>
        /// Same resolution as the other overload, but with an explicit array index and always
        /// against CompleteLayout, which must therefore be set.
        /// </summary>
        private MeaElectrode CreateNewMeaElectrode(int arrayIndex, MeaLayout meaLayout, DisplayLayoutItem dli)
        {
            int hwID;
            if (dli.HardwareID == -1)
            {
                hwID = CompleteLayout.GetHardwareID(arrayIndex, dli.ElectrodeID);
            }
            else
            {
                hwID = dli.HardwareID;
            }

            var electrode = new MeaElectrode(CompleteLayout.GetElectrodeFromHardwareID(hwID));
            electrode.SetGridPosition(dli.Row, dli.Column);

            return electrode;
        }

        /// <summary>
        /// Builds the result from the grid. For a single well taken from a multiwell plate, entries
        /// use the selected array and are keyed by the resolved electrode's HardwareID; otherwise
        /// they are keyed by the item's own HardwareID as stored in the grid.
        /// </summary>
        public DisplayElectrodeArrayLayout GetDisplayElectrodeArrayLayout()
        {
            var electrodeArrayLayout = new DisplayElectrodeArrayLayout();
            var dli = DisplayLayoutViewModel.GetLayoutItems();
            foreach (var item in dli)
            {
                MeaElectrode electrode;
                var meaLayout = MultiwellLayoutViewModel.GetMeaLayout();
                if (meaLayout.IsSingleWellFromMultiWell)
                {
                    electrode = CreateNewMeaElectrode(MultiwellLayoutViewModel.GetSelectedArrayIndex(), meaLayout, item);
                    electrodeArrayLayout.AddElectrode(electrode.HardwareID, electrode);
                }
                else
                {
                    electrode = CreateNewMeaElectrode(meaLayout, item);
                    electrodeArrayLayout.AddElectrode(item.HardwareID, electrode);
                }
            }

            electrodeArrayLayout.DisplayLayoutRows = DisplayLayoutRows;
            electrodeArrayLayout.DisplayLayoutColumns = DisplayLayoutColumns;

            return electrodeArrayLayout;
        }
        /// <summary>
        /// Passes only when the grid has at least one non-empty channel.
        /// </summary>
        public Tools.ResultTuple Validate()
        {
            var count = DisplayLayoutViewModel.GetNumberOfNonEmptyChannels();
            var resultTuple = count > 0 ? Tools.ResultTuple.CreateOkTuple() : Tools.ResultTuple.CreateFailTuple("Display Layout cannot be empty");
            return resultTuple;
        }
        /// <summary>
        /// A name not yet in the list is added, and the field is set without the setter so nothing
        /// is loaded before the file exists. Setting the property after writing then reloads the
        /// grid from the file just saved. Whether a name is already listed depends on how
        /// NamesTuple compares for equality.
        /// </summary>
        private Tools.ResultTuple SaveDisplayLayout(NamesTuple layoutName)
        {
            Tools.ResultTuple resultTuple;
            var di = new DirectoryInfo(LayoutDirectory);
            if (di.Exists)
            {
                var pathFileName = Path.Combine(LayoutDirectory, layoutName.Filename);
                pathFileName = Path.ChangeExtension(pathFileName, DisplayLayoutSettings.FileExtension);
                try
                {
                    // Any exception from here through the write, including IO errors from
                    // WriteDisplayLayout, is returned as a failure with its message.
                    if (!AvailableDisplayLayouts.Contains(layoutName))
                    {
                        AvailableDisplayLayouts.Add(layoutName);
                        _selectedDisplayLayout = layoutName;
                    }

                    WriteDisplayLayout(pathFileName);
                    SelectedDisplayLayout = layoutName;
                    resultTuple = Tools.ResultTuple.CreateOkTuple();
                }
                catch (Exception ex)
                {
                    resultTuple = Tools.ResultTuple.CreateFailTuple(ex.Message);
                }
            }
            else
            {
                 resultTuple = Tools.ResultTuple.CreateFailTuple($"Directory does not exist: {LayoutDirectory}");
            }

            return resultTuple;
        }



        public MeaLayout CompleteLayout { get; set; }


        /// <summary>
        /// Walks the current grid row by row, so a 2×3 grid gives six items in the order (0,0),
        /// (0,1), (0,2), (1,0), (1,1), (1,2). Cells with no electrode at that position in the given
        /// array get empty items, and electrodes outside the grid are left out.
        /// </summary>
        private void CreateNewDisplayLayoutElectrodeList(MeaLayout layout, int arrayIndex)
        {
            var list = new List<DisplayLayoutItem>();

            for (var row = 0; row < DisplayLayoutRows; row++)
            {
                for (var col = 0; col < DisplayLayoutColumns; col++)
                {
                    var electrode = layout.GetElectrodeFromRowColForArray(row, col, arrayIndex);
                    if (electrode != null)
                    {
                        var item = CreateDisplayLayoutItem(electrode);
                        list.Add(item);
                    }
                    else
                    {
                        var item = DisplayLayoutItem.CreateEmptyLayoutItem(row, col);
                        list.Add(item);
                    }
                }
            }

            DisplayLayoutViewModel.SetLayout(DisplayLayoutRows, DisplayLayoutColumns, list);
        }

        /// <summary>
        /// Places electrodes by their GridRow and GridColumn. If two share a cell, Find keeps the
        /// first one; electrodes outside the current size are dropped, and unfilled cells get empty
        /// items.
        /// </summary>
        private void CreateDisplayLayoutFormElectrodeList(List<MeaElectrode> electrodes)
        {
            var list = new List<DisplayLayoutItem>();

            for (var row = 0; row < DisplayLayoutRows; row++)
            {
                for (var col = 0; col < DisplayLayoutColumns; col++)
                {
                    var electrode = electrodes.Find(candidate => candidate.GridColumn == col && candidate.GridRow == row);
                    if (electrode != null)
                    {
                        var item = CreateDisplayLayoutItem(electrode);
                        list.Add(item);
                    }
                    else
                    {
                        var item = DisplayLayoutItem.CreateEmptyLayoutItem(row, col);
                        list.Add(item);
                    }
                }
            }

            DisplayLayoutViewModel.SetLayout(DisplayLayoutRows, DisplayLayoutColumns, list);
        }

        /// <summary>
        /// Carries the electrode's IDs, name, group and grid position over into a grid item.
        /// </summary>
        private static DisplayLayoutItem CreateDisplayLayoutItem(MeaElectrode el) =>
            new DisplayLayoutItem()
            {
                ElectrodeID = el.ID,
                HardwareID = el.HardwareID,
                Column = el.GridColumn,
                Group = el.Group,
                Name = el.Name,
                Row = el.GridRow
            };

        /// <summary>
        /// Keeps the current row and column counts and replaces every cell with an empty item.
        /// </summary>
        private void CreateEmptyDisplayLayout()
        {
            var list = new List<DisplayLayoutItem>();
            for (var row = 0; row < DisplayLayoutRows; row++)
            {
                for (var col = 0; col < DisplayLayoutColumns; col++)
                {
                    var item = DisplayLayoutItem.CreateEmptyLayoutItem(row, col);
                    list.Add(item);
                }
            }

            DisplayLayoutViewModel.SetLayout(DisplayLayoutRows, DisplayLayoutColumns, list);
        }

        /// <summary>
        /// Looks up the pressed button's hardware ID in array 0 of the layout shown; an ID not
        /// found there gives whatever GetElectrodeFromHardwareID returns.
        /// </summary>
        private void OnLayoutButtonSelected(ButtonChangedEventArgs args)
        {
            var layoutForSingleArray = MeaLayout.GetMeaLayoutForArray(0,MultiwellLayoutViewModel.GetMeaLayout());
            CurrentElectrode = layoutForSingleArray.GetElectrodeFromHardwareID(args.HardwareID);
        }
        /// <summary>
        /// Name of the fixed list entry that stands for an empty grid; OpenDisplayLayout clears the
        /// grid for it, and both save commands refuse it.
        /// </summary>
        private static readonly string EMPTY_LAYOUT_NAME = "EmptyDisplayLayout";
    }
}
