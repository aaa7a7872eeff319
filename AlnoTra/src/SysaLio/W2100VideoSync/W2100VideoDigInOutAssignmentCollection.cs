/*
 * Tracks which digital inputs drive which digital outputs for video sync. Each active output gets
 * one wrapper, keyed by channel index, that stores its assigned input. The same wrapper object is
 * handed to every per-input assignment, so setting it once is seen through all of them. Channels
 * not in use sit in the two Available lists, and adding, removing or reassigning moves channels
 * between those lists and the active set. Public adds and removes check the limits and raise
 * selection events, while the Internal variants and the initializers do neither.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace AlnoTra.SysaLio.W2100VideoSync
{
  public class W2100VideoDigInOutAssignmentCollection
  {
    /// <summary>
    /// Active outputs by ChannelIndex. Each value is the single wrapper shared by every
    /// VideoDigInOutAssignments entry.
    /// </summary>
    private Dictionary<int, DigOutWithAssignedDigIn> _digOutDictionary;
    /// <summary>
    /// Indexes into W2100DigIO.DigInChannels that are activated at construction.
    /// </summary>
    private static readonly IReadOnlyList<int> DefaultDigInChannelAssignment = new List<int> {0, 1};

    /// <summary>
    /// Output indexes activated at construction. Their count of four also sets the CanRemoveDigOut
    /// threshold.
    /// </summary>
    private static readonly IReadOnlyList<int> DefaultDigOutChannelAssignment = new List<int>
    {0, 1, 2, 3,};

    public event EventHandler<DigOutSelectionChangedEventArgs> EvtDigOutSelectionChanged;
    public event EventHandler<DigInSelectionChangedEventArgs> EvtDigInSelectionChanged;

    public enum enDigInOutModification {Added, Removed}

    public class DigOutSelectionChangedEventArgs : EventArgs
    {
      private readonly DigOut _digOut;
      private readonly enDigInOutModification _modification;

      public DigOutSelectionChangedEventArgs(DigOut digOut, enDigInOutModification modification)
      {
        _digOut = digOut;
        _modification = modification;
      }

      public DigOut DigOut => _digOut;

      public enDigInOutModification Modification => _modification;
    }

    public class DigInSelectionChangedEventArgs : EventArgs
    {
      private readonly DigIn _digIn;
      private readonly enDigInOutModification _modification;

      public DigInSelectionChangedEventArgs(DigIn digIn, enDigInOutModification modification)
      {
        _digIn = digIn;
        _modification = modification;
      }

      public DigIn DigIn => _digIn;

      public enDigInOutModification Modification => _modification;
    }

    public W2100VideoDigInOutAssignmentCollection()
    {
      _digOutDictionary = new Dictionary<int, DigOutWithAssignedDigIn>();
      _videoDigInOutAssignments = new ObservableCollection<W2100VideoDigInOutAssignment>();
      _availableDigIns = new ObservableCollection<DigIn>();
      _availableDigOuts = new ObservableCollection<DigOut>();

      InitializeHardwareData();
    }

    /// <summary>
    /// Resets every channel to free, activates inputs 0 and 1 and outputs 0 to 3, then links input
    /// 0 to output 0. The inputs are created first and hold no outputs yet. Each output added
    /// afterwards is pushed into every existing assignment, so both end up with all four wrappers.
    /// </summary>
    private void InitializeHardwareData()
    {
      Clear();

      foreach (var digInIndex in DefaultDigInChannelAssignment)
      {
        AddDigInInternal(W2100DigIO.DigInChannels[digInIndex]);
      }

      foreach (var digOutIndex in DefaultDigOutChannelAssignment)
      {
        AddDigOutInternal(W2100DigIO.DigOutChannels[digOutIndex]);
      }

      AssignDigInAndDigOut(W2100DigIO.DigInChannels[0], W2100DigIO.DigOutChannels[0]);
    }

    /// <summary>
    /// Rebuilds the state from a saved output-to-input map. Entries whose input is UndefinedDigIn
    /// are skipped, which leaves that output free. An input shared by several outputs is created
    /// only once, because after its first entry it is no longer in the available list.
    /// AssignDigInAndDigOut throws if either side is not active at that point.
    /// </summary>
    public void InitializeFromAssignment(Dictionary<DigOut, DigIn> assignment)
    {
      Clear();

      foreach (var assignmentItem in assignment)
      {
        if(assignmentItem.Value != W2100DigIO.UndefinedDigIn)
        {
          // Add the dig out if it is still available
          if(_availableDigOuts.Contains(assignmentItem.Key))
          {
            AddDigOutInternal(assignmentItem.Key);
          }

          // Add the dig in if it is still available
          if(_availableDigIns.Contains(assignmentItem.Value))
          {
            AddDigInInternal(assignmentItem.Value);
          }

          // Assign dig out with dig in
          AssignDigInAndDigOut(assignmentItem.Value, assignmentItem.Key);
        }
      }

      _availableDigIns.SortCollection();

      _availableDigOuts.SortCollection();
    }

    /// <summary>
    /// Does nothing, and raises no event, when sixteen outputs are already active, when the output
    /// is not in the pool, or when its channel is already active.
    /// </summary>
    public void AddDigOut(DigOut digOut)
    {
      if (CanAddDigOut)
      {
        if (AvailableDigOuts.Contains(digOut) && !_digOutDictionary.ContainsKey(digOut.ChannelIndex))
        {
          AddDigOutInternal(digOut);

          EvtDigOutSelectionChanged?.Invoke(this,
                                            new DigOutSelectionChangedEventArgs(digOut,
                                                                                enDigInOutModification.Added));
        }
      }
    }

    /// <summary>
    /// Creates one wrapper and gives that same instance to every current input assignment, then
    /// takes the output out of the pool. There is no limit check here, and a repeated ChannelIndex
    /// makes Dictionary.Add throw.
    /// </summary>
    private void AddDigOutInternal(DigOut digOut)
    {
      var digOutWrapper = new DigOutWithAssignedDigIn(digOut);
      _digOutDictionary.Add(digOut.ChannelIndex, digOutWrapper);
      foreach (var item in VideoDigInOutAssignments)
      {
        item.AddDigOut(digOutWrapper);
      }
      if (AvailableDigOuts.Contains(digOut))
      {
        AvailableDigOuts.Remove(digOut);
      }
    }

    /// <summary>
    /// Allowed only while fewer than twelve outputs (MAXDIGOUTS minus the four defaults) sit in the
    /// pool. The output returns to the pool, every assignment drops it, and the input link held by
    /// its wrapper is discarded.
    /// </summary>
    public void RemoveDigOut(DigOut digOut)
    {
      if (CanRemoveDigOut)
      {
        if (_digOutDictionary.ContainsKey(digOut.ChannelIndex))
        {
          _digOutDictionary.Remove(digOut.ChannelIndex);
          foreach (var item in VideoDigInOutAssignments)
          {
            item.RemoveDigOut(digOut);
          }
          AvailableDigOuts.AddSortedElement(digOut);

          EvtDigOutSelectionChanged?.Invoke(this,
                                            new DigOutSelectionChangedEventArgs(digOut,
                                                                                enDigInOutModification.Removed));
        }
      }
    }

    /// <summary>
    /// Requires fewer than four active inputs, the input present in the pool, and no assignment
    /// already on its channel. Otherwise the call is silently ignored.
    /// </summary>
    public void AddDigIn(DigIn digIn)
    {
      if (CanAddDigIn)
      {
        if (AvailableDigIns.Contains(digIn) &&
            VideoDigInOutAssignments.All(digInToDigOut => digInToDigOut.DigIn.ChannelIndex != digIn.ChannelIndex))
        {
          AddDigInInternal(digIn);

          EvtDigInSelectionChanged?.Invoke(this,
                                           new DigInSelectionChangedEventArgs(digIn, enDigInOutModification.Added));
        }
      }
    }

    /// <summary>
    /// The new assignment receives every existing output wrapper, so it sees the current links
    /// right away.
    /// </summary>
    private void AddDigInInternal(DigIn digIn)
    {
      var digInToDigOutAssignment = new W2100VideoDigInOutAssignment(digIn);
      digInToDigOutAssignment.PropertyChanged += OnDigInToDigOutAssignmentChanged;
      foreach (var curOut in _digOutDictionary.Keys)
      {
        digInToDigOutAssignment.AddDigOut(_digOutDictionary[curOut]);
      }
      if (AvailableDigIns.Contains(digIn))
      {
        AvailableDigIns.Remove(digIn);
      }
      VideoDigInOutAssignments.Add(digInToDigOutAssignment);
    }

    private void OnDigInToDigOutAssignmentChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Refused while only one input is active, so this method never removes the last assignment.
    /// </summary>
    public void RemoveDigIn(DigIn digIn)
    {
      var digInToDigOutAssignment = FindDigInToDigOutAssignment(digIn);
      if (CanRemoveDigIn)
      {
        if (digInToDigOutAssignment != null)
        {
          digInToDigOutAssignment.PropertyChanged -= OnDigInToDigOutAssignmentChanged;
          VideoDigInOutAssignments.Remove(digInToDigOutAssignment);
        }
        // Any output linked to the removed input falls back to UndefinedDigIn instead of keeping
        // the stale link.
        foreach (var digOut in _digOutDictionary.Values)
        {
          if (digOut.AssignedDigIn == digIn)
          {
            digOut.AssignedDigIn = W2100DigIO.UndefinedDigIn;
          }
        }

        AvailableDigIns.AddSortedElement(digIn);

        EvtDigInSelectionChanged?.Invoke(this,
                                         new DigInSelectionChangedEventArgs(digIn, enDigInOutModification.Removed));
      }
    }

    private W2100VideoDigInOutAssignment FindDigInToDigOutAssignment(DigIn digIn)
    {
      return VideoDigInOutAssignments.FirstOrDefault(current => current.DigIn == digIn);
    }

    /// <summary>
    /// An input on UndefinedChannel means unlink, and the output's link is cleared instead.
    /// Otherwise both sides must already be active or ArgumentException is thrown. The link is
    /// written to the shared wrapper, so every assignment sees it.
    /// </summary>
    public void AssignDigInAndDigOut(DigIn digIn, DigOut digOut)
    {
      var digInIndex = digIn.ChannelIndex;
      if (digInIndex == DigInOutInfo.UndefinedChannel)
      {
        ClearAssignmentForDigOut(digOut);
        return;
      }
      if (FindDigInToDigOutAssignment(digIn) == null)
      {
        throw new ArgumentException("Dig In is not contained in the dig in collection");
      }
      if (!_digOutDictionary.ContainsKey(digOut.ChannelIndex))
      {
        throw new ArgumentException("Dig Out is not contained in the dig out collection");
      }
      _digOutDictionary[digOut.ChannelIndex].AssignedDigIn = digIn;
    }

    public void ClearAssignmentForDigOut(DigOut digOut)
    {
      if (!_digOutDictionary.ContainsKey(digOut.ChannelIndex))
      {
        throw new ArgumentException("Dig Out is not contained in the dig out collection");
      }
      _digOutDictionary[digOut.ChannelIndex].AssignedDigIn = W2100DigIO.UndefinedDigIn;
    }

    /// <summary>
    /// Returns false when the input is not active. Otherwise the input's assignment decides.
    /// </summary>
    public bool IsAssigned(DigIn digIn, DigOut digOut)
    {
      return FindDigInToDigOutAssignment(digIn)?.IsAssigned(digOut) ?? false;
    }

    public bool ContainsDigIn(DigIn digIn)
    {
      return FindDigInToDigOutAssignment(digIn) != null;
    }

    /// <summary>
    /// Reports false whenever no inputs are active, even if the dictionary still holds outputs.
    /// </summary>
    public bool ContainsDigOut(DigOut digOut)
    {
      if (VideoDigInOutAssignments.Count == 0)
      {
        return false;
      }
      return _digOutDictionary.ContainsKey(digOut.ChannelIndex);
    }

    /// <summary>
    /// Inactive outputs give UndefinedDigIn rather than throwing.
    /// </summary>
    public DigIn GetAssignedDigIn(DigOut digOut)
    {
      if (!ContainsDigOut(digOut))
      {
        return W2100DigIO.UndefinedDigIn;
      }
      return _digOutDictionary[digOut.ChannelIndex].AssignedDigIn;
    }

    /// <summary>
    /// Moves the wrapper, together with its input link, under the new channel key and points it at
    /// the new output. The assignments share that wrapper, so they see the swap. The new output
    /// leaves the pool and the old one returns to it.
    /// </summary>
    public void ReassignDigOut(DigOut oldDigOut, DigOut newDigOut)
    {
      if (!ContainsDigOut(oldDigOut))
      {
        throw new ArgumentException("Old DigOut is not present!");
      }
      if (ContainsDigOut(newDigOut))
      {
        throw new ArgumentException("New DigOut is already present!");
      }

      _digOutDictionary[newDigOut.ChannelIndex] = _digOutDictionary[oldDigOut.ChannelIndex];
      _digOutDictionary[newDigOut.ChannelIndex].DigOut = newDigOut;
      _digOutDictionary.Remove(oldDigOut.ChannelIndex);

      AvailableDigOuts.Remove(newDigOut);
      AvailableDigOuts.AddSortedElement(oldDigOut);
    }

    /// <summary>
    /// Renames the old input's assignment when the new input is not active yet, repoints every
    /// output linked to the old input, and swaps the two inputs in the pool.
    /// </summary>
    public void ReassignDigIn(DigIn oldDigIn, DigIn newDigIn)
    {
      W2100VideoDigInOutAssignment digInToDigOutAssignment;
      if (ContainsDigIn(oldDigIn) && !ContainsDigIn(newDigIn))
      {
        digInToDigOutAssignment = FindDigInToDigOutAssignment(oldDigIn);
        digInToDigOutAssignment.DigIn = newDigIn;
      }

      foreach (var digOut in _digOutDictionary.Values)
      {
        if (digOut.AssignedDigIn == oldDigIn)
        {
          digOut.AssignedDigIn = newDigIn;
        }
      }

      AvailableDigIns.Remove(newDigIn);
      AvailableDigIns.AddSortedElement(oldDigIn);
      // Any assignment whose DigIn is null is then also given the new input.
      digInToDigOutAssignment = FindDigInToDigOutAssignment(null);
      if (digInToDigOutAssignment != null)
      {
        digInToDigOutAssignment.DigIn = newDigIn;
      }
    }

    /// <summary>
    /// Covers every hardware output channel and maps the inactive ones to UndefinedDigIn, so the
    /// result has the shape InitializeFromAssignment reads.
    /// </summary>
    public Dictionary<DigOut, DigIn> GetDigOutToDigInAssignment()
    {
      var result = new Dictionary<DigOut, DigIn>();
      foreach (var digOut in W2100DigIO.DigOutChannels)
      {
        var digIn = GetAssignedDigIn(digOut);
        result.Add(digOut, digIn);
      }
      return result;
    }

    /// <summary>
    /// Empties the active set and refills both pools with every hardware channel in W2100DigIO
    /// order.
    /// </summary>
    public void Clear()
    {
      VideoDigInOutAssignments.Clear();
      _digOutDictionary.Clear();
      AvailableDigIns.Clear();
      AvailableDigOuts.Clear();
      foreach (var digIn in W2100DigIO.DigInChannels)
      {
        AvailableDigIns.Add(digIn);
      }

      foreach (var digOut in W2100DigIO.DigOutChannels)
      {
        AvailableDigOuts.Add(digOut);
      }
    }

    #region Collection Interfaces

    public ObservableCollection<W2100VideoDigInOutAssignment> VideoDigInOutAssignments => _videoDigInOutAssignments;

    public ObservableCollection<DigIn> AvailableDigIns => _availableDigIns;

    public ObservableCollection<DigOut> AvailableDigOuts => _availableDigOuts;

    #endregion  

    #region CollectionFields

    private const int MAXDIGINS = 4;
    private const int MAXDIGOUTS = 16;

    private readonly ObservableCollection<W2100VideoDigInOutAssignment> _videoDigInOutAssignments;
    private readonly ObservableCollection<DigIn> _availableDigIns;
    private readonly ObservableCollection<DigOut> _availableDigOuts;    

    #endregion

    #region CollectionProperties

    public bool CanAddDigIn => VideoDigInOutAssignments.Count < MAXDIGINS;

    public bool CanRemoveDigIn => VideoDigInOutAssignments.Count > 1;

    public bool CanAddDigOut => _digOutDictionary.Count < MAXDIGOUTS;

    public bool CanRemoveDigOut => AvailableDigOuts.Count < MAXDIGOUTS - DefaultDigOutChannelAssignment.Count;

    #endregion
  }
}
