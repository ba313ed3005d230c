// Stand-in for ZXing.Net.Mobile's camera scanner (no registry serves it): Scan() returns the
// code the host queued with `scan CODE`, else null, as a cancelled scan does.
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static ConcurrentQueue<string> QueuedCodes { get; } = new ConcurrentQueue<string>();

        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string FlashButtonText { get; set; }

        public Task<Result> Scan()
        {
            if (!QueuedCodes.TryDequeue(out string code))
                return Task.FromResult<Result>(null);
            return Task.FromResult(new Result(code, null, null, BarcodeFormat.CODE_128));
        }
    }
}
