/*
 * Holds the reply fields that Signer fills in and serializes to JSON.
 */
namespace Evrinex.SigPlusExtLite.JSON
{
    public class SignerResponse
    {
        public int status {get; set;}
        public int responseType {get; set;}
        public string errorMsg {get; set;}
        public int result {get; set;}
    }
}
