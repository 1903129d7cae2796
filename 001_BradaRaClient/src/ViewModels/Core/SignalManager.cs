/*
 * Broadcasts signals, each named by a string id with an optional message, to all Signal
 * subscribers on the UI thread, either through CoreMVVM.SafeUIDispatch or through its awaitable
 * variant. If a handler throws, the remaining handlers of that send are skipped and the exception
 * is swallowed.
 */
using System.Threading.Tasks;

namespace BradaRa.Client.ViewModels.Core {
    public static class SignalManager {
        public static event SignalSendHandler Signal;

        public static void SendSignal(string id) => SendSignal(id, null);
        public static void SendSignal(string id, object message) {
            CoreMVVM.SafeUIDispatch(() => {
                try {
                    if (Signal != null)
                        Signal(id, message);
                }
                catch {

                }
            });
        }

        public static async Task SendSignalAsync(string id) => await SendSignalAsync(id, null);
        public static async Task SendSignalAsync(string id, object message) => await CoreMVVM.SafeUIDispatchAsync(() => {
            try {
                if (Signal != null)
                    Signal(id, message);
            }
            catch {

            }
        });
    }
}
