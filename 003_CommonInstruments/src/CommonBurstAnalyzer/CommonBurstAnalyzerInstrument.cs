
namespace CommonInstruments.CommonBurstAnalyzer
{
}
