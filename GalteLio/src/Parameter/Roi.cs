/*
 * Describes a region of interest as From and To long values, also exposed as doubles scaled down
 * by 1e6 for editing. Setting either form raises PropertyChanged for the double property. MakeRois
 * builds the same default series of regions for each hardware ID. RoiMap holds these lists per ID,
 * in the form YAXLib serializes with the ID as an attribute.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using YAXLib;

namespace GalteLio.Parameter
{
  public class Roi : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private long from;
    public long From
    {
      get
      {
        return from;
      }
      set
      {
        from = value;
        // Only FromDouble is announced, so listeners bound to From itself get no notification.
        OnPropertyChanged(nameof(FromDouble));
      }
    }

    [YAXDontSerialize]
    public double FromDouble
    {
      get
      {
        // Example: From = 2,000,000 reads as 2.0.
        return From / 1e3 / 1e3;
      }
      set
      {
        // The cast truncates toward zero; 1.5 becomes 1,500,000.
        From = (long)(value * 1e3 * 1e3);
        OnPropertyChanged(nameof(FromDouble));
      }
    }

    private long to;
    public long To
    {
      get
      {
        return to;
      }
      set
      {
        to = value;
        OnPropertyChanged(nameof(ToDouble));
      }
    }

    [YAXDontSerialize]
    public double ToDouble
    {
      get
      {
        return To / 1e3 / 1e3;
      }
      set
      {
        To = (long)(value * 1e3 * 1e3);
        OnPropertyChanged(nameof(ToDouble));
      }
    }

    public Roi() { }

    public Roi(long from, long to)
    {
      From = from;
      To = to;
    }

    public static Dictionary<int, List<Roi>> MakeRois(int numberOfRois, List<int> hwIDs)
    {
      var roiArray = new Dictionary<int, List<Roi>>();

      foreach (var hwID in hwIDs)
      {
        var rois = new List<Roi>();
        for (int i = 0; i < numberOfRois; i++)
        {
          rois.Add(MakeRoi(i));
        }

        // Dictionary.Add throws ArgumentException if hwIDs contains the same ID twice.
        roiArray.Add(hwID, rois);
      }

      return roiArray;
    }

    public static Roi MakeRoi(int roiIndex)
    {
      // Index 0 gives 2,000,000 to 4,000,000, and index 1 gives 6,000,000 to 8,000,000; each
      // region is 2,000,000 wide with a 2,000,000 gap before the next.
      return new Roi((2 + 4 * roiIndex) * 1000000L, (4 + 4 * roiIndex) * 1000000L);
    }
  }

  public class RoiMap
  {
    [YAXSerializeAs("Rois")]
    [YAXDictionary(EachPairName = "Roi", KeyName = "HwID", ValueName = "ListOfRois", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
    public Dictionary<int, List<Roi>> RoisPerChannel { get; set; }

    public RoiMap()
    {
      this.RoisPerChannel = new Dictionary<int, List<Roi>>();
    }
  }
}
