using System.Net.Http;
using System.Threading.Tasks;

namespace IxleMex {
    internal sealed class Updater {
        public static readonly HttpClient Http = new HttpClient();
        private readonly string[] bases;
        private string chosen;

        public Updater(params string[] bases) {
            this.bases = bases;
        }

        /// <summary>
        /// Keeps the first base address that answers; while none does, Url uses the first.
        /// </summary>
        public async Task ChooseBaseAsync() {
            if (this.chosen != null) {
                return;
            }
            foreach (string b in this.bases) {
                try {
                    using (HttpResponseMessage r = await Http.GetAsync(b)) {
                        this.chosen = b;
                        return;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Joins the chosen base address with the path.
        /// </summary>
        public string Url(string path) {
            return (this.chosen ?? this.bases[0]).TrimEnd('/') + "/" + path;
        }
    }
}
