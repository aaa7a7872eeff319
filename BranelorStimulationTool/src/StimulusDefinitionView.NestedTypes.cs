/*
 * Declares the view's nested types: a public command enum that ControlEventArgs carries to event
 * handlers, a private enum of primitive icon kinds, and three delegate signatures that take a bool
 * or a stimulator state.
 */
using System;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    public partial class StimulusDefinitionView : UserControl
    {
        public enum EnDefinitionCommand
        {
            Load,
            Save,
            Import,
            Download,
            CloseDialog,
            OK
        }

        /// <summary>
        /// Private, so these icon kinds can be used only inside StimulusDefinitionView.
        /// </summary>
        private enum enPrimitiveIcon
        {
            Sinus,
            Constant,
            BiPhasicRamp,
            BiPhasicPulse,
            Arbitrary,
            Loop,
            LoopStart,
            LoopEnd,
            PositivePulse
        }

        public class ControlEventArgs : EventArgs
        {
            /// <summary>
            /// The private setter is used only by the constructor, so the command is fixed once the
            /// event args exist.
            /// </summary>
            public EnDefinitionCommand Command { get; private set; }
            public ControlEventArgs(EnDefinitionCommand command)
            {
                this.Command = command;
            }
        }

        private delegate void DelegateAllowUserInput(bool canUserInput);
        private delegate void DelegateSetDownloadState(bool download);
        private delegate void DelegateSetStimulatorState(StimulationTool.enState state);
    }
}
