/*
 * Holds the two strings FrxAd and FrxYol, with no logic.
 */
namespace ellefen.Models
{
    public class VallavexFrx
    {
        public string FrxAd { get; set; }
        public string FrxYol { get; set; }
    }
}
