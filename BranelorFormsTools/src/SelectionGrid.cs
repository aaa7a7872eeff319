namespace Branelor.FormsTools
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;

  /// <summary>
  /// SelectionGrid allows to select a single or multiple grid elements in a grid layout
  /// The border of the grid can also have buttons to allow complete row or column selection.
  /// </summary>
  public class SelectionGrid : Panel
  {
    /// <summary>
    /// The visible elements (Grid, Row, Column).
    /// </summary>
    private readonly Dictionary<Point, Element> visibleElements = new Dictionary<Point, Element>();

    /// <summary>
    /// The place holder elements (Grid).
    /// </summary>
    private readonly Dictionary<Point, Element> placeHolderElements = new Dictionary<Point, Element>();

    /// <summary>
    /// Whether or not user selection should be shown
    /// By default this is set to false..
    /// </summary>
    private bool mouseDown;

    /// <summary>
    /// Whether or not selection was done by user dragging mouse
    /// By default this is set to false..
    /// </summary>
    private bool mouseDragElements;

    /// <summary>
    /// The location of the last mouse down event position
    /// </summary>
    private Point mouseDownLocation;

    /// <summary>
    /// The rectangle to have the mouse drag information available.
    /// </summary>
    private Rectangle dragRectangle;

    /// <summary>
    /// Whether or not the mouse is over one of the elements (also in place holder elements)
    /// </summary>
    private bool mouseOverElement;

    /// <summary>
    /// Gets or sets a value indicating whether to display the grid
    /// True to display the grid.
    /// </summary>
    public bool GridVisible { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether labels should be shown on Electrodes
    /// By default this is set to false..
    /// </summary>
    public bool LabelsOnElectrodeVisible { get; set; }

    /// <summary>
    /// Gets or sets the size of the electrode label font
    /// By default this is set to 10..
    /// </summary>
    public int ElectrodelabelFontSize { get; set; }

    /// <summary>
    /// Gets or sets color of text on electrode icon
    /// By default this is set to Black.
    /// </summary>
    public Color ElectrodeLabelColor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the grid layout should be fitted to the control and adapted to size changes
    /// By default this is set to false..
    /// </summary>
    public bool AutoSizeElements { get; set; }

    /// <summary>
    /// Gets the number of columns in the grid.
    /// </summary>
    public int Columns { get; private set; }

    /// <summary>
    /// Gets the number of rows in the grid.
    /// </summary>
    public int Rows { get; private set; }

    /// <summary>
    /// Gets the size of an element of the grid.
    /// </summary>
    public Size ElementSize { get; private set; }

    /// <summary>
    /// Gets the style of the grid elements.
    /// </summary>
    public enStyle Style { get; private set; }

    /// <summary>
    /// Gets or sets color of a not selected grid element
    /// </summary>
    public Color UnselectedElementColor { get; set; }

    /// <summary>
    /// Gets or sets color of a selection rectangle
    /// </summary>
    public Color DragRectangleColor { get; set; }

    /// <summary>
    /// Gets or sets the frame of a selection rectangle
    /// By default this is drawn using black color with solid line.
    /// </summary>
    public Pen DragRectangleFrame { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a border is drawn around the grid elements
    /// By default this is set to false..
    /// </summary>
    public bool GridBorder { get; set; }

    /// <summary>
    /// Gets or sets color of the grid lines
    /// By default this is set to Black.
    /// </summary>
    public Color LineColor { get; set; }

    /// <summary>
    /// Gets or sets thickness of the grid lines in pixels
    /// By default this is set to 1..
    /// </summary>
    public int LineWidth { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selectionable
    /// By default this is set to false..
    /// </summary>
    public bool EnableSelection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether disables mouse drag for selecting elements
    /// By default this is set to false..
    /// </summary>
    public bool DisableMouseDrag { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to display the Border of the grid.
    /// By default this is set to false..
    /// </summary>
    public bool InteractiveBorder { get; set; }

    /// <summary>
    /// Gets or sets the gap between grid and the border elements.
    /// By default this is set to 0..
    /// </summary>
    public int InteractiveBorderGap { get; set; }

    /// <summary>
    /// Occurs when the mouse enters an electrode on the grid
    /// </summary>
    public event Action<MousePositionEventArgs> EvtMouseEnterGridElement;

    /// <summary>
    /// Occurs when the mouse leaves an electrode on the grid
    /// </summary>
    public event Action<EventArgs> EvtMouseLeaveGridElement;

    /// <summary>
    /// Occurs when the a selection starts via a left mouse down on the grid
    /// </summary>
    public event Action EvtSelectionMouseDown;

    /// <summary>
    /// Occurs when the a selection was completed.
    /// </summary>
    public event Action<SelectEventArgs> EvtSelect;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectionGrid" /> class.
    /// </summary>
    public SelectionGrid()
    {
      // Double buffering keeps the frequent Invalidate calls during a drag from flickering.
      this.DoubleBuffered = true;
      this.EnableSelection = false;
      this.InteractiveBorder = false;

      this.Style = enStyle.Rectangles;
      // These defaults only matter for the size-only CreateGrid overload; the list overloads
      // replace Columns and Rows with values taken from the points.
      this.Columns = 32;
      this.Rows = 32;
      this.ElementSize = new Size(10, 10);

      this.GridBorder = false;
      this.LineColor = Color.Black;
      this.LineWidth = 1;

      // A pen width of 0 draws a one-pixel line at any scale in GDI+.
      this.DragRectangleFrame = new Pen(Color.Black, 0);
      this.DragRectangleFrame.DashStyle = DashStyle.Solid;

      this.ElectrodelabelFontSize = 10;
      this.ElectrodeLabelColor = Color.Black;

      // UnselectedElementColor and DragRectangleColor are left at Color.Empty, whose alpha is 0,
      // so cells and the drag fill draw nothing visible until they are set.
      this.DisableMouseDrag = false;
    }

    /// <summary>
    /// Creates a rectilinear Grid
    /// </summary>
    /// <param name="elementSize">Size.</param>
    /// <param name="style">Style.</param>
    public void CreateGrid(Size elementSize, enStyle style)
    {
      // Builds every (column, row) pair from 1 up to Columns and Rows, each with an empty
      // label.
      var gridElements = new List<Tuple<Point, string>>();
      for (var cols = 1; cols <= this.Columns; cols++)
      {
        for (var rows = 1; rows <= this.Rows; rows++)
        {
          gridElements.Add(
            new Tuple<Point, string>(new Point(cols, rows), string.Empty));
        }
      }

      this.CreateGrid(gridElements, elementSize, style);
    }

    /// <summary>
    /// Creates a Grid with user defined elements.
    /// </summary>
    /// <param name="gridElements">Grid elements.</param>
    /// <param name="elementSize">Size.</param>
    /// <param name="style">Style.</param>
    public void CreateGrid(List<Point> gridElements, Size elementSize, enStyle style)
    {
      var createList = new List<Tuple<Point, string>>();

      // Labels are empty for this overload, so the Circles style shows no text on these elements.
      foreach (var elment in gridElements)
      {
        createList.Add(
          new Tuple<Point, string>(new Point(elment.X, elment.Y), string.Empty));
      }

      this.CreateGrid(createList, elementSize, style);
    }

    /// <summary>
    /// Creates a Grid with user defined elements.
    /// </summary>
    /// <param name="gridElements">A list of point containing pairs of (X-, Y-) coordinates of grid elements and labels.</param>
    /// <param name="elementSize">Size.</param>
    /// <param name="style">Style.</param>
    public void CreateGrid(List<Tuple<Point, string>> gridElements, Size elementSize, enStyle style)
    {
      // Establish the number of rows and columns...
      var cols = 0;
      var rows = 0;
      // Coordinates are used as given. Duplicates pass this scan, but Create throws when the
      // second copy is added to the dictionary.
      foreach (var gridElement in gridElements)
      {
        if (gridElement.Item1.X > cols)
        {
          cols = gridElement.Item1.X;
        }

        if (gridElement.Item1.Y > rows)
        {
          rows = gridElement.Item1.Y;
        }
      }

      // Columns and Rows become the largest X and Y present, not a count: points with X from 1 to
      // 8 give Columns 8. An empty list sets both to 0, and Create returns before using them.
      this.Columns = cols;
      this.Rows = rows;
      this.ElementSize = elementSize;
      this.Style = style;

      this.Create(gridElements);
    }

    /// <summary>
    /// Clears the grid.
    /// </summary>
    public void ClearGrid()
    {
      this.visibleElements.Clear();
      this.placeHolderElements.Clear();
    }

    /// <summary>
    /// Sets an element of the grid to a certain color.
    /// </summary>
    /// <param name="elementID">Element id.</param>
    /// <param name="color">Color.</param>
    /// <param name="label">Label of the electrode.</param>
    public void SetElement(Point elementID, Color color, string label)
    {
      // Unknown ids, including placeholder cells, are ignored and cause no redraw.
      if (this.visibleElements.ContainsKey(elementID))
      {
        this.visibleElements[elementID].Color = color;
        this.visibleElements[elementID].Label = label;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Sets the elements to the defined colors.
    /// </summary>
    /// <param name="elementInfo">Dictionary with elementID as key and color.</param>
    public void SetElements(Dictionary<Point, Color> elementInfo)
    {
      // Only colours change here and labels keep their values. Invalidate runs even when no key
      // matched.
      foreach (var elementID in elementInfo.Keys)
      {
        if (this.visibleElements.ContainsKey(elementID))
        {
          this.visibleElements[elementID].Color = elementInfo[elementID];
        }
      }

      this.Invalidate();
    }

    /// <summary>
    /// Clears the elements labels and resets them to the default color.
    /// </summary>
    public void ClearElements()
    {
      // Only colours are reset and labels keep their values. Placeholders are not touched and stay
      // Transparent.
      foreach (var elementID in this.visibleElements.Keys)
      {
        this.visibleElements[elementID].Color = this.UnselectedElementColor;
      }

      this.Invalidate();
    }

    /// <summary>
    /// Raises the <see cref="SizeChanged"/> event after resizing the grid if necessary
    /// </summary>
    /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
    protected override void OnSizeChanged(EventArgs e)
    {
      if (this.AutoSizeElements is true && this.Columns > 0 && this.Rows > 0)
      {
        // Integer division picks the largest square cell that fits both ways: 300 x 200 pixels
        // with 10 columns and 5 rows gives min(30, 40) = 30. The check above keeps Columns and
        // Rows above zero, so the division cannot throw.
        var defaultSize = Math.Min(this.Width / this.Columns, this.Height / this.Rows);
        this.ElementSize = new Size(defaultSize, defaultSize);

        foreach (var visibleElement in this.visibleElements)
        {
          // Visible elements and placeholders are placed with the same rules as in Create.
          visibleElement.Value.Rectangle = this.GetElementRectangle(visibleElement.Key, visibleElement.Value.Type);
        }

        foreach (var placeHolderElement in this.placeHolderElements)
        {
          placeHolderElement.Value.Rectangle = this.GetElementRectangle(placeHolderElement.Key, placeHolderElement.Value.Type);
        }

        this.Invalidate();
      }

      base.OnSizeChanged(e);
    }

    /// <summary>
    /// Computes the rectangle of an element from its key and type, as Create places it.
    /// </summary>
    /// <returns>The element rectangle.</returns>
    /// <param name="key">Element key.</param>
    /// <param name="type">Element type.</param>
    private Rectangle GetElementRectangle(Point key, enType type)
    {
      int xPos, yPos;
      if (type == enType.RowElement)
      {
        xPos = 0;
        yPos = this.InteractiveBorderGap + (key.Y * this.ElementSize.Width);
      }
      else if (type == enType.ColumnElement)
      {
        xPos = this.InteractiveBorderGap + (key.X * this.ElementSize.Width);
        yPos = 0;
      }
      else if (this.InteractiveBorder)
      {
        xPos = 1 + this.InteractiveBorderGap + (key.X * this.ElementSize.Width);
        yPos = 1 + this.InteractiveBorderGap + (key.Y * this.ElementSize.Height);
      }
      else
      {
        xPos = 1 + ((key.X - 1) * this.ElementSize.Width);
        yPos = 1 + ((key.Y - 1) * this.ElementSize.Height);
      }

      return new Rectangle(xPos, yPos, this.ElementSize.Width, this.ElementSize.Height);
    }

    /// <summary>
    /// Sets a Grid with user defined number of elements
    /// </summary>
    /// <param name="gridElements">Dictionary holding information.</param>
    private void Create(List<Tuple<Point, string>> gridElements)
    {
      // Clearing first lets the same grid be rebuilt repeatedly. An empty list leaves the grid
      // empty.
      this.visibleElements.Clear();
      this.placeHolderElements.Clear();

      if (gridElements.Count == 0)
      {
        return;
      }

      if (this.AutoSizeElements is true)
      {
        // This is the same sizing rule as OnSizeChanged, applied to the current control size
        // before that size is overwritten below.
        var defaultSize = Math.Min(this.Width / this.Columns, this.Height / this.Rows);
        this.ElementSize = new Size(defaultSize, defaultSize);
      }

      // Dimension..
      this.Width = this.Columns * this.ElementSize.Width;
      // The control is resized to fit the cells exactly: 8 rows of 10 pixels give a height of 80.
      // Setting Width and Height raises OnSizeChanged, which with AutoSizeElements recomputes
      // ElementSize from these new values.
      this.Height = this.Rows * this.ElementSize.Height;

      // Interactive Border...
      if (this.InteractiveBorder)
      {
        // One extra cell each way holds the row and column buttons, plus the gap and a 1-pixel
        // margin: 8 columns of 10 pixels with a gap of 4 give 1 + 4 + 90 = 95.
        this.Width = 1 + this.InteractiveBorderGap + ((this.Columns + 1) * this.ElementSize.Width);
        this.Height = 1 + this.InteractiveBorderGap + ((this.Rows + 1) * this.ElementSize.Height);

        // Add row elements and define their position within the panel, dependent on the style
        for (var rows = 1; rows <= this.Rows; rows++)
        {
          var element = new Element
          {
            Type = enType.RowElement,
            Color = this.UnselectedElementColor,
          };

          var xPos = 0;
          // Row buttons sit at the left edge under the key (0, row). Each is shifted down by the
          // gap plus one cell per row index.
          var yPos = this.InteractiveBorderGap + (rows * this.ElementSize.Width);

          element.Rectangle = new Rectangle(xPos, yPos, this.ElementSize.Width, this.ElementSize.Height);

          this.visibleElements.Add(new Point(0, rows), element);
        }

        // Add column elements and define their position within the panel, dependent on the style
        for (var cols = 1; cols <= this.Columns; cols++)
        {
          var element = new Element
          {
            Type = enType.ColumnElement,
            Color = this.UnselectedElementColor,
          };

          var xPos = this.InteractiveBorderGap + (cols * this.ElementSize.Width);
          var yPos = 0;

          element.Rectangle = new Rectangle(xPos, yPos, this.ElementSize.Width, this.ElementSize.Height);

          // Column buttons use the key (column, 0). With the border on, a grid point (0, r) or (c,
          // 0) inside the grid range shares a key with a button, and Add throws.
          this.visibleElements.Add(new Point(cols, 0), element);
        }
      }

      // Add grid elements (visible and place holder elements) and define their position...

      // Add visible elements
      foreach (var gridElement in gridElements)
      {
        var element = new Element
        {
          Type = enType.GridElement,
          Color = this.UnselectedElementColor,
        };

        int xPos, yPos;
        if (this.InteractiveBorder)
        {
          // With the border, a cell at X lies X cells from the left after the gap, so column 1
          // lands just right of the row buttons: X = 3, width 10 and gap 4 give 1 + 4 + 30 = 35.
          xPos = 1 + this.InteractiveBorderGap + (gridElement.Item1.X * this.ElementSize.Width);
          yPos = 1 + this.InteractiveBorderGap + (gridElement.Item1.Y * this.ElementSize.Height);
        }
        else
        {
          // Without the border, coordinates count from 1: X = 3 at width 10 gives 1 + 20 = 21. X =
          // 0 lands partly left of the control.
          xPos = 1 + (gridElement.Item1.X - 1) * this.ElementSize.Width;
          yPos = 1 + (gridElement.Item1.Y - 1) * this.ElementSize.Height;
        }

        element.Rectangle = new Rectangle(xPos, yPos, this.ElementSize.Width, this.ElementSize.Height);
        element.Label = gridElement.Item2;

        // A duplicate coordinate in the list throws here, since Dictionary.Add rejects an existing
        // key.
        this.visibleElements.Add(new Point(gridElement.Item1.X, gridElement.Item1.Y), element);
      }

      // Add place holder elements...
      for (var rows = 1; rows <= this.Rows; rows++)
      {
        for (var cols = 1; cols <= this.Columns; cols++)
        {
          // Placeholders fill every 1-based cell the caller did not supply, so a click or drag can
          // start or end over an empty cell. OnPaint never draws them.
          var point = new Point(cols, rows);

          // ..only add place holder for those which are not on the visible list
          if (this.visibleElements.ContainsKey(point) == false)
          {
            var element = new Element
            {
              Type = enType.GridElement,

              // Need to notice that place holder elements (i.e. those which are not defined by user to be present in the grid,
              // hence they serve as place holder only) are transparent
              Color = Color.Transparent,
            };

            int xPos, yPos;
            if (this.InteractiveBorder)
            {
              xPos = 1 + this.InteractiveBorderGap + (cols * this.ElementSize.Width);
              yPos = 1 + this.InteractiveBorderGap + (rows * this.ElementSize.Height);
            }
            else
            {
              xPos = 1 + ((cols - 1) * this.ElementSize.Width);
              yPos = 1 + ((rows - 1) * this.ElementSize.Height);
            }

            element.Rectangle = new Rectangle(xPos, yPos, this.ElementSize.Width, this.ElementSize.Height);

            this.placeHolderElements.Add(point, element);
          }
        }
      }
    }

    /// <summary>
    /// Determines whether the specified pixel is over an element.
    /// </summary>
    /// <returns><c>true</c> if the specified pixel is over an element; otherwise, <c>false</c>.</returns>
    /// <param name="pixel">Pixel.</param>
    private bool IsOverElement(Point pixel)
    {
      if (this.IsOverVisibleElement(pixel) || this.IsOverPlaceHolderElement(pixel))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Determines whether the specified pixel is over a visible element
    /// </summary>
    /// <returns><c>true</c> if the specified pixel is over a visible element; otherwise, <c>false</c>.</returns>
    /// <param name="pixel">Pixel.</param>
    private bool IsOverVisibleElement(Point pixel)
    {
      foreach (var point in this.visibleElements.Keys)
      {
        if (this.visibleElements[point].Contains(pixel))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether the specified pixel is over a placeholder element.
    /// </summary>
    /// <returns><c>true</c> if the specified pixel is over a placeholder element; otherwise, <c>false</c>.</returns>
    /// <param name="pixel">Pixel.</param>
    private bool IsOverPlaceHolderElement(Point pixel)
    {
      foreach (var point in this.placeHolderElements.Keys)
      {
        if (this.placeHolderElements[point].Contains(pixel))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the identifier of a given element
    /// </summary>
    /// <returns>The element identifier.</returns>
    /// <param name="pixel">Pixel.</param>
    private Point GetElementID(Point pixel)
    {
      // (-1, -1) marks a pixel over no element and is never a key in either dictionary.
      var id = new Point(-1, -1);

      // Visible elements are searched before placeholders, so a pixel claimed by both resolves to
      // the visible one.
      foreach (var point in this.visibleElements.Keys)
      {
        if (this.visibleElements[point].Contains(pixel))
        {
          id = point;
          return id;
        }
      }

      foreach (var point in this.placeHolderElements.Keys)
      {
        if (this.placeHolderElements[point].Contains(pixel))
        {
          id = point;
          return id;
        }
      }

      return id;
    }

    /// <summary>
    /// Raises the <see cref="MouseMove"/> check for available element and trigger selection, if applicable...
    /// </summary>
    /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // The id is looked up before the tests below. The indexing further down is valid because
      // IsOverVisibleElement being true means GetElementID found the pixel among the visible
      // elements.
      var id = this.GetElementID(e.Location);

      if (this.IsOverElement(e.Location))
      {
        this.mouseOverElement = true;

        // Fire Mouse Over Electrode Event
        if (this.IsOverVisibleElement(e.Location))
        {
          // This fires on every mouse move over a visible element, not only when the pointer first
          // enters it.
          this.EvtMouseEnterGridElement?.Invoke(new MousePositionEventArgs(
            this.visibleElements[id].Type,
            id));
        }

        // Update drag rectangle...
        if (this.EnableSelection && this.mouseDown && this.DisableMouseDrag is false)
        {
          // The drag rectangle only follows the pointer while it is over some element. Moves
          // outside all elements keep the last rectangle.
          this.mouseDragElements = true;

          // Normalises the rectangle so width and height never go negative: mouse down at (50, 40)
          // and a move to (20, 60) give X 20, width 30, Y 40 and height 20.
          if (this.mouseDownLocation.X < e.X)
          {
            this.dragRectangle.X = this.mouseDownLocation.X;
            this.dragRectangle.Width = e.X - this.mouseDownLocation.X;
          }
          else
          {
            this.dragRectangle.X = e.X;
            this.dragRectangle.Width = this.mouseDownLocation.X - e.X;
          }

          if (this.mouseDownLocation.Y < e.Y)
          {
            this.dragRectangle.Y = this.mouseDownLocation.Y;
            this.dragRectangle.Height = e.Y - this.mouseDownLocation.Y;
          }
          else
          {
            this.dragRectangle.Y = e.Y;
            this.dragRectangle.Height = this.mouseDownLocation.Y - e.Y;
          }

          this.Invalidate();
        }
      }

      // mouseOverElement is cleared only in OnMouseLeave. Once it is set, this fires on each move
      // away from visible elements, including moves over placeholders.
      if (this.IsOverVisibleElement(e.Location) is false && this.mouseOverElement)
      {
        // Fire Mouse Leave Electrode
        this.EvtMouseLeaveGridElement?.Invoke(new EventArgs());
      }
    }

    /// <summary>
    /// Raises the <see cref="OnMouseLeave"/> event and notifies that the mouse left the grid elements
    /// </summary>
    /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);

      // Fires at most once per leave and then clears the flag. Without a subscriber the flag stays
      // set.
      if (this.mouseOverElement && this.EvtMouseLeaveGridElement != null)
      {
        // Fire Mouse Out Electrode
        this.EvtMouseLeaveGridElement.Invoke(new EventArgs());
        this.mouseOverElement = false;
      }
    }

    /// <summary>
    /// Raises the <see cref="OnMouseDown"/> to determine if there is the start of a new Selection
    /// </summary>
    /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (this.EnableSelection)
      {
        // Any mouse button starts a selection, because the button is not checked.
        this.mouseDown = true;
        this.mouseDownLocation = e.Location;

        this.EvtSelectionMouseDown?.Invoke();
      }
    }

    /// <summary>
    /// Raises the <see cref="OnMouseUp"/> event and finalizes on the end of a selection / dragging.
    /// </summary>
    /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (this.EnableSelection)
      {
        // Point is a value type, so both corners start as (0, 0) and change independently. A
        // corner not over an element stays (0, 0).
        var pointLeftTop = new Point();
        var pointRightBottom = pointLeftTop;

        if (this.mouseDragElements)
        {
          // Right and Bottom lie one pixel past the rectangle, so the far corner is tested just
          // outside the dragged area.
          if (this.IsOverElement(new Point(this.dragRectangle.Left, this.dragRectangle.Top)))
          {
            pointLeftTop = this.GetElementID(new Point(this.dragRectangle.Left, this.dragRectangle.Top));
          }

          if (this.IsOverElement(new Point(this.dragRectangle.Right, this.dragRectangle.Bottom)))
          {
            pointRightBottom = this.GetElementID(new Point(this.dragRectangle.Right, this.dragRectangle.Bottom));
          }
        }
        else
        {
          if (this.IsOverElement(new Point(e.X, e.Y)))
          {
            pointLeftTop = this.GetElementID(new Point(e.X, e.Y));
            pointRightBottom = this.GetElementID(new Point(e.X, e.Y));
          }
        }

        // The event type comes from the top-left element. If that corner matches no key, no event
        // is raised, but the drag state below is still reset.
        if (this.EvtSelect != null)
        {
          if (this.visibleElements.ContainsKey(pointLeftTop))
          {
            this.EvtSelect(new SelectEventArgs(this.visibleElements[pointLeftTop].Type, pointLeftTop, pointRightBottom));
          }
          else if (this.placeHolderElements.ContainsKey(pointLeftTop))
          {
            this.EvtSelect(new SelectEventArgs(this.placeHolderElements[pointLeftTop].Type, pointLeftTop, pointRightBottom));
          }
        }

        // Reset on every release while selection is enabled, so the next move does not extend the
        // old drag.
        this.mouseDown = false;
        this.mouseDragElements = false;

        this.Invalidate();
      }
    }

    /// <summary>
    /// Raises the <see cref="OnPaint"/> event.
    /// </summary>
    /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // With GridVisible false nothing is drawn, including the drag rectangle.
      if (this.GridVisible)
      {
        var pen = new Pen(this.LineColor, this.LineWidth);
        var graph = e.Graphics;

        if (this.InteractiveBorder)
        {
          // Row and column buttons are drawn as outlines only, and their Color is not used.
          foreach (var element in this.visibleElements)
          {
            if (element.Value.Type == enType.RowElement)
            {
              graph.DrawRectangle(pen, element.Value.Rectangle);
            }

            if (element.Value.Type == enType.ColumnElement)
            {
              graph.DrawRectangle(pen, element.Value.Rectangle);
            }
          }
        }

        if (this.Style == enStyle.Rectangles)
        {
          foreach (var element in this.visibleElements)
          {
            if (element.Value.Type == enType.GridElement)
            {
              // Shrinking by 2 pixels leaves a visible gap between neighbouring fills. When
              // GridBorder is on, the border uses the full rectangle.
              var rectangle = new Rectangle(element.Value.Rectangle.X, element.Value.Rectangle.Y, element.Value.Rectangle.Width - 2, element.Value.Rectangle.Height - 2);

              graph.FillRectangle(new SolidBrush(element.Value.Color), rectangle);

              if (this.GridBorder)
              {
                graph.DrawRectangle(pen, element.Value.Rectangle);
              }
            }
          }
        }
        else if (this.Style == enStyle.GridLines)
        {
          if (this.InteractiveBorder)
          {
            // Lines start one cell plus the gap from the top and left, past the row and column
            // buttons.
            var xOffset = this.ElementSize.Width + this.InteractiveBorderGap;
            var yOffset = this.ElementSize.Height + this.InteractiveBorderGap;

            var width = xOffset + (this.ElementSize.Width * (this.Columns + 1));
            var height = yOffset + (this.ElementSize.Height * (this.Rows + 1));

            // Rows + 2 horizontal lines and Columns + 2 vertical lines are drawn.
            for (var x = 0; x <= this.Rows + 1; x++)
            {
              graph.DrawLine(pen, xOffset, yOffset + (x * this.ElementSize.Height), width, yOffset + (x * this.ElementSize.Height));
            }

            for (var y = 0; y <= this.Columns + 1; y++)
            {
              graph.DrawLine(pen, xOffset + (y * this.ElementSize.Width), yOffset, xOffset + (y * this.ElementSize.Width), height);
            }
          }
          else
          {
            // The loops draw only the inner lines. The outer frame comes from the rectangle below,
            // shrunk by 1 so its right and bottom edges stay inside the control.
            for (var rows = 1; rows <= this.Rows; rows++)
            {
              graph.DrawLine(pen, 0, rows * this.ElementSize.Height, this.Width, rows * this.ElementSize.Height);
            }

            for (var cols = 1; cols <= this.Columns; cols++)
            {
              graph.DrawLine(pen, cols * this.ElementSize.Width, 0, cols * this.ElementSize.Width, this.Height);
            }

            graph.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
          }

          // Cells are filled after the lines, so an opaque colour covers the lines beneath it.
          foreach (var element in this.visibleElements)
          {
            if (element.Value.Type == enType.GridElement)
            {
              graph.FillRectangle(new SolidBrush(element.Value.Color), element.Value.Rectangle);
            }
          }
        }
        else if (this.Style == enStyle.Circles)
        {
          var font = new Font("Arial", this.ElectrodelabelFontSize);
          var solidBrush = new SolidBrush(this.ElectrodeLabelColor);
          var keepFormat = new StringFormat()
          {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center,
          };

          foreach (var element in this.visibleElements)
          {
            if (element.Value.Type == enType.GridElement)
            {
              // Shrinking by 1 keeps the ellipse and its outline inside the element rectangle.
              var rectangle = new Rectangle(element.Value.Rectangle.X, element.Value.Rectangle.Y, element.Value.Rectangle.Width - 1, element.Value.Rectangle.Height - 1);
              graph.FillEllipse(new SolidBrush(element.Value.Color), rectangle);

              if (this.GridBorder)
              {
                graph.DrawEllipse(pen, rectangle);
              }

              // Only add non-empty labels
              if (this.LabelsOnElectrodeVisible && element.Value.Label != string.Empty)
              {
                graph.DrawString(element.Value.Label, font, solidBrush, rectangle, keepFormat);
              }
            }
          }
        }

        // Finally draw the selection rectangle
        if (this.mouseDragElements)
        {
          // The fill is painted after the frame, so a non-transparent DragRectangleColor covers
          // the elements under the drag and the inner half of the frame line.
          graph.DrawRectangle(this.DragRectangleFrame, this.dragRectangle);
          graph.FillRectangle(new SolidBrush(this.DragRectangleColor), this.dragRectangle);
        }
      }
    }

    /// <summary>
    /// Element class.
    /// </summary>
    private class Element
    {
      /// <summary>
      /// Gets or sets the color of the element.
      /// </summary>
      public Color Color { get; set; }

      /// <summary>
      /// Gets or sets the rectangle defining the element.
      /// </summary>
      public Rectangle Rectangle { get; set; }

      /// <summary>
      /// Gets or sets the type of element.
      /// </summary>
      public enType Type { get; set; }

      /// <summary>
      /// Gets or sets the label of the element.
      /// </summary>
      public string Label { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="Element"/> class.
      /// </summary>
      public Element()
      {
        // Create always overwrites Color and Type, so Undefined is never seen on an element stored
        // in the grid.
        this.Color = Color.Black;
        this.Rectangle = new Rectangle();
        this.Type = enType.Undefined;
        this.Label = string.Empty;
      }

      /// <summary>
      /// Determines if the pixel is over the element.
      /// </summary>
      /// <returns>true if the pixel is over the element; otherwise, false.</returns>
      /// <param name="pixel">Pixel.</param>
      public bool Contains(Point pixel)
      {
        // Rectangle.Contains excludes the right and bottom edges, so neighbouring elements never
        // both claim a boundary pixel.
        return this.Rectangle.Contains(pixel);
      }
    }

    /// <summary>
    /// User selection type
    /// </summary>
    public enum enType
    {
      /// <summary>
      /// Undefined selection
      /// </summary>
      Undefined,

      /// <summary>
      /// Single grid element selection
      /// </summary>
      GridElement,

      /// <summary>
      /// Row element selection
      /// </summary>
      RowElement,

      /// <summary>
      /// Column element selection
      /// </summary>
      ColumnElement,
    }

    /// <summary>
    /// The style of the SelectionGrid.
    /// </summary>
    public enum enStyle
    {
      /// <summary>
      /// Grid elements are drawn as round elements with a radius of half the width.
      /// </summary>
      Circles,

      /// <summary>
      /// Grid elements are drawn as rectangular elements.
      /// </summary>
      Rectangles,

      /// <summary>
      /// Grid is drawn as a grid lines which cover the whole grid size: Number of Cols * Rows Height.
      /// </summary>
      GridLines,
    }

    /// <summary>
    /// Provides data for the EvtMouseEnterGridElement event
    /// </summary>
    public class MousePositionEventArgs : EventArgs
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="MousePositionEventArgs" /> class.
      /// </summary>
      /// <param name="type">Type.</param>
      /// <param name="position">Position.</param>
      public MousePositionEventArgs(enType type, Point position)
      {
        this.Type = type;
        this.Position = position;
      }

      /// <summary>
      /// Gets the selection type of the mouse position
      /// </summary>
      public enType Type { get; }

      /// <summary>
      /// Gets the position of the mouse
      /// </summary>
      public Point Position { get; }
    }

    /// <summary>
    /// Provides data for the EvtSelect event
    /// </summary>
    public class SelectEventArgs : EventArgs
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="SelectEventArgs"/> class.
      /// </summary>
      /// <param name="type">Type.</param>
      /// <param name="leftTop">Top left point of the selection.</param>
      /// <param name="rightBottom">Bottom right point of the selection.</param>
      public SelectEventArgs(enType type, Point leftTop, Point rightBottom)
      {
        this.Type = type;
        // With this overload the values are grid coordinates, not pixels. For a single click, Left
        // equals Right and Top equals Bottom.
        this.Left = leftTop.X;
        this.Top = leftTop.Y;

        this.Right = rightBottom.X;
        this.Bottom = rightBottom.Y;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="SelectEventArgs"/> class.
      /// </summary>
      /// <param name="type">Type.</param>
      /// <param name="left">Element pixel left.</param>
      /// <param name="top">Element pixel top.</param>
      /// <param name="right">Element pixel right.</param>
      /// <param name="bottom">Element pixel bottom.</param>
      public SelectEventArgs(enType type, int left, int top, int right, int bottom)
      {
        this.Type = type;
        this.Left = left;
        this.Top = top;
        this.Right = right;
        this.Bottom = bottom;
      }

      /// <summary>
      /// Gets the selection type of the selected element
      /// </summary>
      public enType Type { get; private set; }

      /// <summary>
      /// Gets the left margin of the selected element
      /// </summary>
      public int Left { get; private set; }

      /// <summary>
      /// Gets the top margin of the selected element
      /// </summary>
      public int Top { get; private set; }

      /// <summary>
      /// Gets the right margin of the selected element
      /// </summary>
      public int Right { get; private set; }

      /// <summary>
      /// Gets the bottom margin of the selected element
      /// </summary>
      public int Bottom { get; private set; }
    }
  }
}
