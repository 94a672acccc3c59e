/*
 * Plain class of decimal? values for a carino, with no Table attribute; decimal keeps exact
 * base-ten values, unlike the double? fields of tb_cari.
 */
namespace ellefen.YModels
{
    public class vw_cari_t
    {
        public int? carino { get; set; }
        public decimal ? borc { get; set; }
        public decimal ? alacak { get; set; }
        public decimal? bakiye { get; set; }
        public decimal ? ceksnt { get; set; }
        public decimal ? parcali { get; set; }
        public decimal ? pbakiye { get; set; }
    }
}
