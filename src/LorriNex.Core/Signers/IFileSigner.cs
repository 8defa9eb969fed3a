/*
 * Declares an asynchronous contract that signs an input file and writes the result to an output
 * path.
 */
using System.Threading.Tasks;

namespace LorriNex.Core.Signing.Signers {

    public interface IFileSigner {
        Task<bool> SignFile(string inFile, string outFile);
    }
}
