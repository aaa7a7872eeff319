using Branelor.MeaConfigurations;
using Branelor.Tools.DisplayControls;
using CommonInstruments.View;
using CommonInstruments.CommonBurstAnalyzer;

namespace CommonInstruments.CommonBurstAnalyzer
{
}
