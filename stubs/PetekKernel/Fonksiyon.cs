// Stand-in for the ERP kernel's (PetekKernel) helper functions, written from the back end's callers only.
using System;

namespace PetekKernel.Fonksiyon
{
    public static class fn
    {
        // The word between the first two marks in text; "" when there are not two.
        public static string BilgiAra(string text, char mark)
        {
            int i = text == null ? -1 : text.IndexOf(mark);
            int j = i < 0 ? -1 : text.IndexOf(mark, i + 1);
            return j < 0 ? "" : text.Substring(i + 1, j - i - 1);
        }

        // A database number; null reads as 0.
        internal static int Sayi(object o)
        {
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }
    }
}
