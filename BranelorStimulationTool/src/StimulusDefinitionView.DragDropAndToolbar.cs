/*
 * Handles the stimulus editor's drag-and-drop, selection and toolbar for a sequence of stimulus
 * primitives, keeping three views in step with the shared settings model. Dragging a palette item
 * onto the stimulus panel adds icons and inserts primitives into settings at the same index.
 * Dragging within the panel reorders both, and dropping on the trash panel removes them. Selecting
 * an item rebuilds the type-specific editor, highlights the item (and its loop partner) and
 * redraws the preview chart and the colour bands on the overall stimulus chart. Toolbar handlers
 * write to settings only while the initializing flag is clear, and raise EvtControl commands for
 * save, close and download.
 */
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
  public partial class StimulusDefinitionView : UserControl
  {
    /// <summary>
    /// Drop on a panel: an item coming from another panel (the palette) is copied in as a new
    /// primitive at the drop position, while an item already in this panel is only moved. The
    /// panel's child order is kept equal to the primitive order in settings, since the same index
    /// goes to both.
    /// </summary>
    private void flowLayoutPanelStimulus_DragDrop(object sender, DragEventArgs e)
    {
      PrimitiveItem item = (PrimitiveItem)e.Data.GetData(typeof(PrimitiveItem));

      if (item != null)
      {
        FlowLayoutPanel dropTarget = (FlowLayoutPanel)sender;
        FlowLayoutPanel dragSource = (FlowLayoutPanel)item.Parent;

        if (dragSource != dropTarget)
        {
          // The palette item's Name must match an enPrimitiveType member exactly, or Enum.Parse
          // throws and nothing is added.
          enPrimitiveType type = (enPrimitiveType)Enum.Parse(typeof(enPrimitiveType), item.Name);

          List<PrimitiveItem> newPrimitiveItems = new List<PrimitiveItem>();
          PrimitiveItem duplicate = new PrimitiveItem();
          duplicate.Name = item.Name;
          duplicate.BackgroundImage = item.BackgroundImage;
          duplicate.Size = new Size(40, 40);
          duplicate.BorderStyle = BorderStyle.FixedSingle;
          duplicate.BackgroundImageLayout = ImageLayout.Center;
          duplicate.MouseDown += new MouseEventHandler(PrimitiveItem_MouseDown);
          duplicate.MouseUp += new MouseEventHandler(PrimitiveItem_MouseUp);
          duplicate.MouseMove += new MouseEventHandler(PrimitiveItem_MouseMove);
          newPrimitiveItems.Add(duplicate);

          // A loop is shown as two icons, start and end, so a second copy is made to carry the end
          // marker.
          if (type == enPrimitiveType.Loop)
          {
            PrimitiveItem duplicateLoopEnd = new PrimitiveItem();
            duplicateLoopEnd.Name = item.Name;
            duplicateLoopEnd.BackgroundImage = item.BackgroundImage;
            duplicateLoopEnd.Size = new Size(40, 40);
            duplicateLoopEnd.BorderStyle = BorderStyle.FixedSingle;
            duplicateLoopEnd.BackgroundImageLayout = ImageLayout.Center;
            duplicateLoopEnd.MouseDown += new MouseEventHandler(PrimitiveItem_MouseDown);
            duplicateLoopEnd.MouseUp += new MouseEventHandler(PrimitiveItem_MouseUp);
            duplicateLoopEnd.MouseMove += new MouseEventHandler(PrimitiveItem_MouseMove);
            newPrimitiveItems.Add(duplicateLoopEnd);
          }

          // Dropping on empty space appends after the last child; dropping onto an existing child
          // inserts in its place. For example, with 3 children and a drop on the child at index 1,
          // the new items take indices 1 (and 2 for a loop), and the old child moves to 3 (or 4).
          Point clientPos = dropTarget.PointToClient(new Point(e.X, e.Y));
          Control destItem = dropTarget.GetChildAtPoint(clientPos);
          int index = dropTarget.Controls.Count;

          if (destItem != null)
          {
            index = dropTarget.Controls.GetChildIndex(destItem, false);
          }

          // Controls.Add appends at the end, so SetChildIndex afterwards moves each new item into
          // place, keeping a loop's start and end adjacent and in order.
          foreach (PrimitiveItem i in newPrimitiveItems)
          {
            dropTarget.Controls.Add(i);
          }

          for (int i = 0; i < newPrimitiveItems.Count; i++)
          {
            dropTarget.Controls.SetChildIndex(newPrimitiveItems[i], index + i);
          }

          dropTarget.Invalidate();
          dragSource.Invalidate();

          // The settings model gets the same index as the panel. Its returned list is paired with
          // the new icons by position, so it must hold no more entries than the icons made here:
          // one, or two for a loop.
          List<PrimitiveBaseCore> primitives = settings.AddPrimitive(index, type);

          for (int i = 0; i < primitives.Count; i++)
          {
            newPrimitiveItems[i].Primitive = primitives[i];

            if (type == enPrimitiveType.Loop)
            {
              // Loop markers get narrower 20x40 icons, and the start or end image is chosen by the
              // marker each icon was paired with, not by its list position.
              if (((PrimitiveLoopMarker)primitives[i]).ElementType == PrimitiveLoopMarker.enLoopElementType.Start)
              {
                newPrimitiveItems[i].BackgroundImage = primitiveIcons[enPrimitiveIcon.LoopStart];
                newPrimitiveItems[i].Size = new Size(20, 40);
              }
              else if (((PrimitiveLoopMarker)primitives[i]).ElementType == PrimitiveLoopMarker.enLoopElementType.End)
              {
                newPrimitiveItems[i].BackgroundImage = primitiveIcons[enPrimitiveIcon.LoopEnd];
                newPrimitiveItems[i].Size = new Size(20, 40);
              }

            }
          }
          // The first new item is selected, which also builds its editor and refreshes both
          // charts.
          this.SelectPrimitiveItem(duplicate);
        }
        else
        {
          Point clientPos = dropTarget.PointToClient(new Point(e.X, e.Y));
          // Within the same panel, a drop on empty space moves the item to the last index (Count -
          // 1), because the item is already one of the children.
          int destinationIndex = dropTarget.Controls.Count - 1;

          Control destItem = dropTarget.GetChildAtPoint(clientPos);

          if (destItem != null)
          {
            destinationIndex = dropTarget.Controls.GetChildIndex(destItem, false);
          }

          dropTarget.Controls.SetChildIndex(item, destinationIndex);
          dropTarget.Invalidate();
          // Moves the primitive in settings to the same index so the model order follows the panel
          // order.
          settings.MovePrimitive(item.Primitive, destinationIndex);
        }
      }
    }

    /// <summary>
    /// Makes the given item current: clears and repaints highlights, swaps in a new editor control
    /// for its primitive type and redraws the preview and colour bands. The item must carry a
    /// Primitive, and loop items must carry a PrimitiveLoopMarker.
    /// </summary>
    private void SelectPrimitiveItem(PrimitiveItem item)
    {
      this.selectedPrimitiveItem = item;
      panelStimulusDefinitionUI.Controls.Clear();

      // All highlights are cleared first. For a loop marker, the icon whose primitive ID equals
      // the selected marker's CounterPartID is also highlighted, so both ends of the loop stand
      // out.
      foreach (Control control in flowLayoutPanelStimulus.Controls)
      {
        control.BackColor = Color.Transparent;
        if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Loop && control is PrimitiveItem)
        {
          if (((PrimitiveItem)control).Primitive.ID == ((PrimitiveLoopMarker)selectedPrimitiveItem.Primitive).CounterPartID)
          {
            control.BackColor = colorSelectedItem;
          }
        }
      }
      selectedPrimitiveItem.BackColor = colorSelectedItem;

      // One editor is built per primitive type, each bound to the primitive object itself and to
      // the current output mode and stimulator protocol. The loop editor needs neither. A type
      // with no branch leaves the editor panel empty.
      if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Constant)
      {
        PrimitiveUIConstant pc = new PrimitiveUIConstant((PrimitiveConstant)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
        pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
        // Every editor reports "set as default" through the one shared handler below.
        pc.EvtSetDefault += new PrimitiveUIConstant.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
        panelStimulusDefinitionUI.Controls.Add(pc);
      }
      else
      {
        if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.BiPhasicPulse)
        {
          PrimitiveUIBiPhasicPulse pc = new PrimitiveUIBiPhasicPulse((PrimitiveBiPhasicPulse)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
          pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
          pc.EvtSetDefault += new PrimitiveUIBiPhasicPulse.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
          panelStimulusDefinitionUI.Controls.Add(pc);
        }
        else
        {
          if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.PositivePulse)
          {
            PrimitiveUIPositivePulse pc = new PrimitiveUIPositivePulse((PrimitivePositivePulse)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
            pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
            pc.EvtSetDefault += new PrimitiveUIPositivePulse.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
            panelStimulusDefinitionUI.Controls.Add(pc);
          }
          else
          {
            if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.BiPhasicRamp)
            {
              PrimitiveUIBiPhasicRamp pc = new PrimitiveUIBiPhasicRamp((PrimitiveBiPhasicRamp)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
              pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
              pc.EvtSetDefault += new PrimitiveUIBiPhasicRamp.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
              panelStimulusDefinitionUI.Controls.Add(pc);
            }
            else
            {
              if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Sinus)
              {
                PrimitiveUISinus pc = new PrimitiveUISinus((PrimitiveSinus)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
                pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
                pc.EvtSetDefault += new PrimitiveUISinus.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
                panelStimulusDefinitionUI.Controls.Add(pc);
              }
              else
              {
                if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Arbitrary)
                {
                  PrimitiveUIArbitrary pc = new PrimitiveUIArbitrary((PrimitiveArbitrary)selectedPrimitiveItem.Primitive, settings.OutputMode, settings.StimulatorProtocol);
                  pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
                  pc.EvtSetDefault += new PrimitiveUIArbitrary.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
                  panelStimulusDefinitionUI.Controls.Add(pc);
                }
                else
                {
                  if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Loop)
                  {
                    PrimitiveUILoop pc = new PrimitiveUILoop((PrimitiveLoopMarker)selectedPrimitiveItem.Primitive);
                    pc.SetColorScheme(this.BackColor, toolStrip.BackColor);
                    pc.EvtSetDefault += new PrimitiveUILoop.SetDefaultEventHandler(PrimitiveUI_OnSetDefault);
                    panelStimulusDefinitionUI.Controls.Add(pc);
                  }
                }
              }
            }
          }
        }
      }

      // The colour band is drawn on the overall stimulus chart and the preview on the primitive
      // chart, both for the selected primitive.
      ShowPrimitiveColorBand(selectedPrimitiveItem.Primitive);
      ShowVirtualChannelStimulus(selectedPrimitiveItem.Primitive);
    }

    /// <summary>
    /// Copies the edited primitive's values into the settings' default instance of the same type
    /// through DeepCopy. The copy is made into the default, so later edits to the primitive don't
    /// change it. Types with no branch are ignored.
    /// </summary>
    private void PrimitiveUI_OnSetDefault(PrimitiveBaseCore primitive)
    {
      if (primitive.PrimitiveType == enPrimitiveType.Arbitrary)
      {
        settings.DefaultPrimitiveArbitrary.DeepCopy((PrimitiveArbitrary)primitive);
      }
      else
      {
        if (primitive.PrimitiveType == enPrimitiveType.BiPhasicPulse)
        {
          settings.DefaultPrimitiveBiPhasicPulse.DeepCopy((PrimitiveBiPhasicPulse)primitive);
        }
        else
        {
          if (primitive.PrimitiveType == enPrimitiveType.PositivePulse)
          {
            settings.DefaultPrimitivePositivePulse.DeepCopy((PrimitivePositivePulse)primitive);
          }
          else
          {
            if (primitive.PrimitiveType == enPrimitiveType.BiPhasicRamp)
            {
              settings.DefaultPrimitiveBiPhasicRamp.DeepCopy((PrimitiveBiPhasicRamp)primitive);
            }
            else
            {
              if (primitive.PrimitiveType == enPrimitiveType.Constant)
              {
                settings.DefaultPrimitiveConstant.DeepCopy((PrimitiveConstant)primitive);
              }
              else
              {
                if (primitive.PrimitiveType == enPrimitiveType.Sinus)
                {
                  settings.DefaultPrimitiveSinus.DeepCopy((PrimitiveSinus)primitive);
                }
                else
                {
                  if (primitive.PrimitiveType == enPrimitiveType.Loop)
                  {
                    settings.DefaultPrimitiveLoop.DeepCopy((PrimitiveLoopMarker)primitive);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the pressed-state flag and turns dropping back on for the stimulus panel once the
    /// mouse is released.
    /// </summary>
    private void PrimitiveItem_MouseUp(object sender, MouseEventArgs e)
    {
      this.mouseDownOnPrimitiveItem = false;
      this.flowLayoutPanelStimulus.AllowDrop = true;
    }

    /// <summary>
    /// DropTarget_DragOver is attached to no panel, so the Copy set here holds for the whole drag.
    /// </summary>
    private void DropTarget_DragEnter(object sender, DragEventArgs e)
    {
      e.Effect = DragDropEffects.Copy;
    }

    private void panelTrash_DragDrop(object sender, DragEventArgs e)
    {
      // GetData returns null when the dragged data is not a PrimitiveItem, and then the drop is
      // ignored.
      PrimitiveItem item = (PrimitiveItem)e.Data.GetData(typeof(PrimitiveItem));

      if (item != null)
      {
        // The item is removed from whichever flow panel holds it.
        FlowLayoutPanel parent = (FlowLayoutPanel)item.Parent;

        // Remove the primitive item from its flow layout panel
        parent.Controls.Remove(item);
        parent.Invalidate();

        // Also remove the counterpart marker if it is a loop primitive
        if (item.Primitive is PrimitiveLoopMarker)
        {
          // The matching marker is found by comparing each icon's marker ID with this marker's
          // CounterPartID. Resetting counterPartItem after each miss leaves it null when no icon
          // matches.
          System.Guid counterPartID = ((PrimitiveLoopMarker)item.Primitive).CounterPartID;
          PrimitiveItem counterPartItem = null;

          foreach (object control in parent.Controls)
          {
            counterPartItem = control as PrimitiveItem;
            if (counterPartItem != null && counterPartItem.Primitive is PrimitiveLoopMarker && ((PrimitiveLoopMarker)(counterPartItem).Primitive).ID == counterPartID)
            {
              break;
            }
            counterPartItem = null;
          }

          if (counterPartItem != null)
          {
            parent.Controls.Remove(counterPartItem);
            parent.Invalidate();
          }
        }

        // Remove the primitive from the stimulator settings
        settings.RemovePrimitive(item.Primitive);

        // When primitives remain, the first one is selected so the editor and charts never show
        // the removed primitive. This relies on panel child 0 holding settings primitive 0.
        if (settings.GetPrimitiveCount() > 0)
        {
          this.ShowPrimitiveColorBand(settings.GetPrimitive(0));
          this.ShowVirtualChannelStimulus(settings.GetPrimitive(0));
          PrimitiveItem primitiveItem = (PrimitiveItem)flowLayoutPanelStimulus.Controls[0];
          this.SelectPrimitiveItem(primitiveItem);
        }
        else
        {
          // With no primitives left, the preview chart and the editor are emptied instead.
          tChartPrimitive.Series.Clear(true);
          panelStimulusDefinitionUI.Controls.Clear();
        }
      }
    }

    private void DropTarget_DragOver(object sender, DragEventArgs e)
    {
      e.Effect = DragDropEffects.Move;
    }

    internal void SetStartStimulusModeVisible(bool visible)
    {
      toolStripDropDownButtonStartStimulusMode.Visible = visible;
      toolStripSeparatorStartStimulusMode.Visible = visible;
    }

    internal void SetStartStimulusModeEnabled(bool enabled)
    {
      toolStripDropDownButtonStartStimulusMode.Enabled = enabled;
    }

    /// <summary>
    /// Docks the toolbar and resizes the control around it. An unchanged dock returns at once and
    /// skips all resizing. For Top or Bottom the control keeps its initial size and panelMover
    /// shrinks by the toolbar height; for Left or Right the control grows by the toolbar width and
    /// panelMover keeps its full initial size. Other dock styles only set toolStrip.Dock.
    /// </summary>
    internal void SetToolbarDock(DockStyle dock)
    {
      if (toolStrip.Dock == dock)
      {
        return;
      }

      toolStrip.Dock = dock;

      switch (dock)
      {
        case DockStyle.Bottom:
          this.Width = initialWidth;
          this.Height = initialHeight;
          panelMover.Width = initialWidth;
          panelMover.Height = initialHeight - toolStrip.Height;
          // Example: initial size 600x400 with a 25-pixel toolbar gives a 600x375 panelMover at
          // (0,0) for Bottom, or at (0,25) for Top, so the panel sits below the bar.
          panelMover.Location = new Point(0, 0);
          // A horizontal toolbar uses 24-pixel download icons and a vertical one uses 32-pixel
          // icons. The red variant shows while downloadRequired is set.
          if (downloadRequired)
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_red_24px;
          }
          else
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_24px;
          }
          break;

        case DockStyle.Top:
          this.Width = initialWidth;
          this.Height = initialHeight;
          panelMover.Width = initialWidth;
          panelMover.Height = initialHeight - toolStrip.Height;
          panelMover.Location = new Point(0, toolStrip.Height);
          if (downloadRequired)
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_red_24px;
          }
          else
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_24px;
          }
          break;

        case DockStyle.Right:
          this.Width = initialWidth + toolStrip.Width;
          this.Height = initialHeight;
          panelMover.Width = initialWidth;
          panelMover.Height = initialHeight;
          panelMover.Location = new Point(0, 0);
          if (downloadRequired)
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_red_32px;
          }
          else
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_32px;
          }
          break;

        case DockStyle.Left:
          this.Width = initialWidth + toolStrip.Width;
          this.Height = initialHeight;
          panelMover.Width = initialWidth;
          panelMover.Height = initialHeight;
          // Docked left, panelMover is shifted right by the toolbar width so the bar doesn't cover
          // it.
          panelMover.Location = new Point(toolStrip.Width, 0);
          if (downloadRequired)
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_red_32px;
          }
          else
          {
            toolStripButtonDownload.Image = Properties.Resources.CMOS_MEA_Control_set_stimulator_32px;
          }
          break;
      }
    }

    /// <summary>
    /// Imports a stimulus file into the live settings, but only when its output mode matches the
    /// current one.
    /// </summary>
    private void toolStripButtonImport_Click(object sender, EventArgs e)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.Filter = "Stimulus files (*.stsd;*.xml)|*.stsd;*.xml";
      openFileDialog.Title = "Import Stimulus";

      if (!string.IsNullOrEmpty(PathToStimulusPatternFiles))
      {
        openFileDialog.InitialDirectory = PathToStimulusPatternFiles;
      }

      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        // The file is first read into a throwaway settings instance only to learn its output mode,
        // so the live settings stay unchanged when the modes differ.
        SettingsStimulator importedSettings = new SettingsStimulator(0);
        importedSettings.ReadStimulus(openFileDialog.FileName, true, false);
        // ArtefactSuppression is saved before the read and restored after it, so an import never
        // changes that setting.
        SettingsStimulator.enArtefactSuppression artefactSuppression = settings.ArtefactSuppression;

        if (importedSettings.OutputMode == settings.OutputMode)
        {
          settings.ReadStimulus(openFileDialog.FileName, false, listModeActive);
          settings.ArtefactSuppression = artefactSuppression;
          return;
        }

        string caption = "Incompatible output mode.";
        if (settings.OutputMode == enOutputMode.Current)
        {
          MessageBox.Show("The selected file contains definitions for voltage stimulation." + "\nThe currently selected output mode is current stimulation." + "\nPlease select a different file or switch output mode.", caption);
        }
        else
        {
          if (settings.OutputMode == enOutputMode.Voltage)
          {
            MessageBox.Show("The selected file contains definitions for current stimulation." + "\nThe currently selected output mode is voltage stimulation." + "\nPlease select a different file or switch output mode.", caption);
          }
        }

        // On a mismatch the handler calls itself and reopens the dialog, which repeats until the
        // user picks a file with the matching mode or cancels.
        toolStripButtonImport_Click(sender, e);
      }
    }

    /// <summary>
    /// Writes the current stimulus to the chosen file, then raises the Save command to any
    /// EvtControl listener.
    /// </summary>
    private void toolStripButtonExport_Click(object sender, EventArgs e)
    {
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      saveFileDialog.Filter = "Stimulus files (*.stsd;*.xml)|*.stsd;*.xml";
      saveFileDialog.Title = "Export Stimulus";

      if (!string.IsNullOrEmpty(PathToStimulusPatternFiles))
      {
        saveFileDialog.InitialDirectory = PathToStimulusPatternFiles;
      }

      if (saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        settings.WriteStimulus(saveFileDialog.FileName);
      }

      if (EvtControl != null)
      {
        EvtControl.Invoke(new ControlEventArgs(EnDefinitionCommand.Save));
      }
    }

    /// <summary>
    /// The primitives are removed from the model first, then the panel, editor, preview series and
    /// stimulus lines are emptied so the view matches the empty model.
    /// </summary>
    private void toolStripButtonClear_Click(object sender, EventArgs e)
    {
      settings.RemovePrimitives();
      ClearStimulusView();
    }

    private void toolStripButtonClose_Click(object sender, EventArgs e)
    {
      if (EvtControl != null)
      {
        EvtControl.Invoke(new ControlEventArgs(EnDefinitionCommand.CloseDialog));
      }
    }

    /// <summary>
    /// Runs only when a download is pending and a listener is attached. Before raising Download, it
    /// pushes any unapplied values from the open editor into its primitive.
    /// </summary>
    private void toolStripButtonDownload_Click(object sender, EventArgs e)
    {
      if (downloadRequired && EvtControl != null)
      {
        // Each editor is applied only when its control type matches the selected primitive's type.
        // Because SelectPrimitiveItem shows just one editor, at most one ApplyValues runs.
        foreach (object control in panelStimulusDefinitionUI.Controls)
        {
          if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Arbitrary && control is PrimitiveUIArbitrary)
          {
            ((PrimitiveUIArbitrary)control).ApplyValues();
          }
          else
          {
            if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.BiPhasicPulse && control is PrimitiveUIBiPhasicPulse)
            {
              ((PrimitiveUIBiPhasicPulse)control).ApplyValues();
            }
            else
            {
              if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.PositivePulse && control is PrimitiveUIPositivePulse)
              {
                ((PrimitiveUIPositivePulse)control).ApplyValues();
              }
              else
              {
                if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.BiPhasicRamp && control is PrimitiveUIBiPhasicRamp)
                {
                  ((PrimitiveUIBiPhasicRamp)control).ApplyValues();
                }
                else
                {
                  if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Sinus && control is PrimitiveUISinus)
                  {
                    ((PrimitiveUISinus)control).ApplyValues();
                  }
                  else
                  {
                    if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Constant && control is PrimitiveUIConstant)
                    {
                      ((PrimitiveUIConstant)control).ApplyValues();
                    }
                    else
                    {
                      if (selectedPrimitiveItem.Primitive.PrimitiveType == enPrimitiveType.Loop && control is PrimitiveUILoop)
                      {
                        ((PrimitiveUILoop)control).ApplyValues();
                      }
                    }
                  }
                }
              }
            }
          }
        }

        EvtControl.Invoke(new ControlEventArgs(EnDefinitionCommand.Download));
      }
    }

    private void toolStripNumericUpDownDeltaAmplitude_ValueChanged(object sender, EventArgs e)
    {
      // The initializing guard keeps values set by code during setup from being written back into
      // settings.
      if (!initializing)
      {
        settings.AmplitudeFactor = (int)toolStripNumericUpDownDeltaAmplitude.NumericUpDownControl.Value;
      }
    }

    private void toolStripNumericUpDownOffset_ValueChanged(object sender, EventArgs e)
    {
      if (!initializing)
      {
        if (settings.OutputMode == enOutputMode.Voltage)
        {
          // The shown value is scaled by 1000 and truncated to int. For example, 1.5 becomes 1500
          // and 0.0015 becomes 1. Output modes other than voltage and current leave Offset
          // unchanged.
          settings.Offset = (int)(toolStripNumericUpDownOffset.NumericUpDownControl.Value * 1000m);
        }
        else
        {
          if (settings.OutputMode == enOutputMode.Current)
          {
            settings.Offset = (int)(toolStripNumericUpDownOffset.NumericUpDownControl.Value * 1000m);
          }
        }
      }
    }

    private void toolStripButtonLoop_Click(object sender, EventArgs e)
    {
      if (!initializing)
      {
        // Toggles looping and refreshes the toolbar so its state shows the new value.
        settings.Loop = !settings.Loop;
        UpdateToolStrip();
      }
    }

    private void toolStripDropDownButtonStartStimulusMode_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      if (!initializing)
      {
        // The clicked item's ToString, which is its text, must equal an enStartMode member name,
        // or Enum.Parse throws.
        settings.StartMode = (SettingsStimulator.enStartMode)Enum.Parse(typeof(SettingsStimulator.enStartMode), e.ClickedItem.ToString());

        // Switching to digital input start turns the Ignore left by manual start into Gate.
        // Manual start always uses Ignore. Any other combination is left unchanged.
        if (settings.StartMode == SettingsStimulator.enStartMode.DigitalInput && settings.RetriggerAction == SettingsStimulator.enRetriggerAction.Ignore)
        {
          settings.RetriggerAction = SettingsStimulator.enRetriggerAction.Gate;
        }
        else
        {
          if (settings.StartMode == SettingsStimulator.enStartMode.Manual)
          {
            settings.RetriggerAction = SettingsStimulator.enRetriggerAction.Ignore;
          }
        }

        UpdateToolStrip();
      }
    }

    private void toolStripComboBoxMarkerPort_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (!initializing)
      {
        // Every entry other than the triggerOutDeactivated text must be a boxed int, because it is
        // unboxed directly. The deactivated entry is stored as -1.
        if (toolStripComboBoxMarkerPort.SelectedItem.ToString() != triggerOutDeactivated)
        {
          settings.MarkerPortID = (int)toolStripComboBoxMarkerPort.SelectedItem;
        }
        else
        {
          settings.MarkerPortID = -1;
        }
      }
    }

    /// <summary>
    /// Empties every view of the stimulus without touching the settings model. Callers clear the
    /// model themselves.
    /// </summary>
    private void ClearStimulusView()
    {
      panelStimulusDefinitionUI.Controls.Clear();
      flowLayoutPanelStimulus.Controls.Clear();
      tChartPrimitive.Series.Clear(true);
      lineStimulus.Clear();
      lineSync.Clear();
      lineSyncBuffer.Clear();
    }

    /// <summary>
    /// Rebuilds the preview chart with one line series per channel from the settings' overlay
    /// expansion for this primitive. Time and value are both scaled by 0.001, so a point (2500,
    /// 800) is drawn at (2.5, 0.8). An output mode other than voltage or current still adds series,
    /// but with no points.
    /// </summary>
    private void ShowVirtualChannelStimulus(PrimitiveBaseCore primitive)
    {
      tChartPrimitive.Series.Clear(true);
      linesPrimitive.Clear();

      List<List<DataPoint>> channelPoints = settings.ExpandOverlay(primitive.ID);

      for (int channel = 0; channel < channelPoints.Count; channel++)
      {
        linesPrimitive.Add(new Line());
        linesPrimitive[channel].Color = colorStimulusTrace;
        linesPrimitive[channel].LinePen.Width = LineWidthPrimitive;
        tChartPrimitive.Series.Add(linesPrimitive[channel]);

        for (int point = 0; point < channelPoints[channel].Count; point++)
        {
          if (settings.OutputMode == enOutputMode.Voltage)
          {
            linesPrimitive[channel].Add(channelPoints[channel][point].Time * 0.001, channelPoints[channel][point].Value * 0.001);
          }
          else if (settings.OutputMode == enOutputMode.Current)
          {
            linesPrimitive[channel].Add(channelPoints[channel][point].Time * 0.001, channelPoints[channel][point].Value * 0.001);
          }
        }
      }
    }

    /// <summary>
    /// Marks where the primitive occurs on the overall stimulus chart. Earlier bands are removed
    /// through primitiveColorBands, which exists so each call can undo the previous one.
    /// </summary>
    private void ShowPrimitiveColorBand(PrimitiveBaseCore primitive)
    {
      foreach (ColorBand colorBand in primitiveColorBands)
      {
        tChartStimulus.Tools.Remove(colorBand);
      }
      primitiveColorBands.Clear();

      // One band is added for each time span returned. Start and end are scaled by 0.001, so the
      // span (1000, 3000) is drawn from 1.0 to 3.0 on the bottom axis. The bands are
      // semi-transparent, have no outline and can't be resized by the user.
      foreach (Tuple<long, long> timeSpan in settings.GetPrimitiveTimeStampsFromTo(primitive))
      {
        ColorBand colorBand = new ColorBand();
        colorBand.Active = true;
        colorBand.Axis = tChartStimulus.Axes.Bottom;
        colorBand.Brush.Color = Color.FromArgb(127, 192, 255, 255);
        colorBand.Brush.Gradient.Transparency = 50;
        colorBand.Pen.Visible = false;
        colorBand.ResizeEnd = false;
        colorBand.ResizeStart = false;
        colorBand.Start = timeSpan.Item1 * 0.001;
        colorBand.End = timeSpan.Item2 * 0.001;
        tChartStimulus.Tools.Add(colorBand);
        primitiveColorBands.Add(colorBand);
      }
    }
  }
}
