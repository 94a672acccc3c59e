/*
 * Nests two enums inside a class, one listing table names and one listing design types that
 * ConvertF.GetFrxYol turns into paths.
 */
namespace ellefen.Models
{
    public class Enums
    {
        public enum Table
        {
            tb_stok,
            tb_cari,
        }

        public enum TasarimTip
        {
            CariEkstre,                             // Cari Ekstre
            StokEtiket,                             // Stok Etiket
        }
    }
}
