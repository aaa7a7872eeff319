/*
 * Holds a receiver index and a headstage index, both zero-based, and shows them one-based:
 * receiver 0 with headstage 2 gives "RE 1 / HS 3".
 */
namespace AlnoTra.SysaLio.DaqConfiguration
{
    public class W2100AudioSource
    {
        public int Receiver { get; private set; }
        public int HeadstageIndex { get; private set; }

        public W2100AudioSource(int receiver, int headstageIndex)
        {
            Receiver = receiver;
            HeadstageIndex = headstageIndex;
        }

        public override string ToString()
        {
            return $"RE {Receiver + 1} / HS {HeadstageIndex + 1}";
        }
    }
}
