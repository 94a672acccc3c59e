/*
 * Defines three integer enums: FisTip, Tablo and TasarimTip. FisTip and Tablo give every member an
 * explicit value, grouped into numeric bands such as 101–107, 221–235 and 761–782. Their members
 * therefore line up with raw numbers stored or written elsewhere, such as the literal codes 761,
 * 762 and 764 in the controller's ravipos-hizli query. No value repeats within either enum, so
 * each defined value has exactly one name.
 */
namespace ellefen.Models
{
    /// <summary>
    /// Casting an unlisted int such as 143 or 543 still yields a FisTip, but one without a name, so
    /// ToString returns the digits and Enum.IsDefined returns false.
    /// </summary>
    public enum FisTip
    {
        /// <summary>
        /// This is the only negative member. default(FisTip) is 0, which is VallavexKart, so an
        /// unassigned FisTip field reads as VallavexKart rather than this value.
        /// </summary>
        VallavexRapor = -1,
        VallavexKart = 0,
        FiyatListe = 3,

        BalikGiris = 10,
        BalikHasat = 11,
        BalikOlum = 12,

        YemGiris = 13,
        YemCikis = 14,
        Yemleme = 15,

        Operasyon = 16,
        Enjeksiyon = 17,

        ReceteFis = 60,

        CariDevir = 101,
        CariIslem = 102,
        CariVirman = 103,
        CariBorc = 104,
        CariAlacak = 105,
        CariMutabakat = 106,
        CariKurFarki = 107,

        VallavexSatis = 141,
        VallavexSIade = 142,
        VallavexPesBorc = 144,
        VallavexNakitTah = 145,
        VallavexKKartTah = 146,
        VallavexNakitOdm = 147,
        VallavexKKartOdm = 148,
        VallavexKKartKom = 149,
        VallavexTaksit = 150,

        VallavexAlis = 151,
        VallavexAIade = 152,

        PersonelMaas = 181,
        PersonelNakitO = 182,
        PersonelBankaO = 183,
        PersonelBorc = 184,
        PersonelAlacak = 185,
        PersonelNakitT = 186,
        PersonelBankaT = 187,
        PersonelIslem = 188,
        PersonelIzin = 190,

        EvrakArsiv = 191,
        CariArsiv = 192,
        StokArsiv = 193,

        ParaTeslim = 200,

        KasaDevir = 221,
        KasaIslem = 222,
        KasaVirman = 223,
        KasaTahsilat = 224,
        KasaOdeme = 225,
        KasaCekilen = 226,
        KasaYatan = 227,
        KasaPCekTahsilat = 228,
        KasaPCekOdeme = 229,
        KasaPSenetTahsilat = 230,
        KasaPSenetOdeme = 231,
        KasaFaturaTahsilat = 232,
        KasaFaturaOdeme = 233,
        KasaGenelGelir = 234,
        KasaGenelMasraf = 235,

        BankaDevir = 261,
        BankaIslem = 262,
        BankaVirman = 263,
        BankaGelenHavale = 264,
        BankaGidenHavale = 265,
        BankaPos = 266,
        BankaKrediKart = 267,
        BankaPosKom = 268,

        CekMusteri = 301,
        CekFirma = 302,
        CekIslemMusteri = 303,
        CekIslemFirma = 304,
        ParcaliCekMusteri = 305,
        ParcaliCekFirma = 306,

        SenetMusteri = 341,
        SenetFirma = 342,
        SenetIslemMusteri = 343,
        SenetIslemFirma = 344,
        ParcaliSenetMusteri = 345,
        ParcaliSenetFirma = 346,

        TeklifGonder = 401,
        TeklifTopla = 402,

        SiparisAlinan = 421,
        SiparisVerilen = 422,
        SiparisATalep = 423,
        SiparisVTalep = 424,

        StokDevir = 461,
        StokIslem = 462,
        StokTransfer = 463,
        StokFire = 464,
        StokSarf = 465,
        StokGiris = 466,
        StokCikis = 467,
        StokGirisIade = 468,
        StokCikisIade = 469,
        StokSayim = 470,

        /// <summary>
        /// Declaration order differs from numeric order here, with 503 listed before 502. Because
        /// every value is explicit, moving these lines changes nothing, and comparisons and sorts
        /// go by number: 501, 502, 503, 504.
        /// </summary>
        IrsaliyeAlis = 501,
        IrsaliyeAlisIade = 503,
        IrsaliyeSatis = 502,
        IrsaliyeSatisIade = 504,
        KonsinyeAlis = 505,
        KonsinyeAlisIade = 507,
        KonsinyeSatis = 506,
        KonsinyeSatisIade = 508,
        ServisAlis = 509,
        ServisSatis = 510,

        Mustahsil = 521,

        FaturaAlis = 541,
        FaturaSatis = 542,
        FaturaAlisIade = 544,
        FaturaSatisIade = 545,

        HizmetAlis = 560,
        HizmetAlisIade = 562,
        HizmetSatis = 561,
        HizmetSatisIade = 563,

        AboneSatis = 581,

        AboneBorc = 582,
        /// <summary>
        /// AboneBBorc is 588, the highest value in this band, even though it is declared second.
        /// </summary>
        AboneBBorc = 588,
        AboneAlacak = 583,

        AboneBanka = 584,
        AboneBankaO = 585,
        AboneNakit = 586,
        AboneNakitO = 587,

        SayimFis = 641,
        SayimBir = 642,

        UretimGiris = 661,
        UretimCikis = 662,
        SecmeGiris = 663,
        SecmeCikis = 664,
        UretimFire = 665,
        Uretim = 668,
        Secme = 669,

        ResFis = 701,
        ResPaket = 702,
        ResHizli = 703,
        ResPVerme = 708,
        ResPAlma = 709,

        /// <summary>
        /// The controller's query matches these values with literals rather than these members.
        /// Renumbering PosSatis, PosSIade or PosASiparis would therefore leave that query filtering
        /// on the old numbers.
        /// </summary>
        PosSatis = 761,
        PosSIade = 762,
        PosASiparis = 764,
        PosVSiparis = 765,
        PosGelir = 767,
        PosMasraf = 768,
        PosTahsilat = 770,
        PosAlis = 771,
        PosAIade = 772,
        PosSayim = 773,
        PosPalet = 774,
        PosParaAl = 778,
        PosParaVer = 779,
        PosAYukle = 781,
        PosABosalt = 782,

        OkyanusBasv = 801,
        OkyanusTespit = 802,
        OkyanusKurul = 803,
        OkyanusNBagis = 804,
        OkyanusNYardim = 805,
        OkyanusABagis = 806,
        OkyanusAYardim = 807,
        OkyanusIade = 808,

        MuhMahsup = 851,
        MuhTahsil = 852,
        MuhTediye = 853
    }
    /// <summary>
    /// Some Tablo values coincide with FisTip: CariKart and CariDevir are both 101, and PosKart and
    /// PosSatis are both 761. Others do not: MustahsilFis is 502 while FisTip.Mustahsil is 521, and
    /// SecmeRecete shares 661 with UretimGiris. Casting one enum to the other therefore does not
    /// carry names across consistently.
    /// </summary>
    public enum Tablo
    {
        /// <summary>
        /// No Tablo member has the value 0, so default(Tablo) is an unnamed value rather than
        /// Default. Code that needs this marker must assign -1 explicitly.
        /// </summary>
        Default = -1,

        FiyatListe = 3,

        SmsKart = 4,
        TanimKart = 5,

        ReceteFis = 60,

        CariKart = 101,
        CariFis = 102,
        KimlikKart = 103,
        AdresKart = 104,

        BayiKart = 111,
        GelirGiderKart = 140,

        MusteriKart = 141,
        VallavexPos = 142,

        SaticiKart = 181,
        SaticiFis = 182,
        PersonelKart = 183,

        KasaKart = 221,
        KasaFis = 222,
        SubeKart = 223,

        BankaKart = 261,
        BankaFis = 262,

        CekKart = 301,
        CekFis = 302,
        CekDurum = 303,

        SenetKart = 341,
        SenetFis = 342,
        SenetDurum = 343,

        SiparisFis = 421,

        StokKart = 461,
        StokFis = 462,
        DepoKart = 463,
        BirimKart = 464,
        FiyatKart = 465,
        KisimKart = 466,

        DovizKart = 467,
        DovizKur = 468,

        Barkod = 469,

        IrsaliyeFis = 501,
        MustahsilFis = 502,

        FaturaFis = 541,

        AboneKart = 581,
        AbonelikKart = 582,

        SayimFis = 641,
        SayimBir = 642,

        SecmeRecete = 661,
        UretimFis = 662,

        Restoran = 701,

        Mobel = 741,

        PosKart = 761,
        PosFis = 762,

        BagisciKart = 801,
        KisiKart = 802,
        BasvuruKart = 803,

        KullaniciKart = 901,
        FirmaKart = 902
    }
    /// <summary>
    /// CariEkstre is set to 1 and StokEtiket takes the next value, 2. default(TasarimTip) is 0,
    /// which has no name in this enum.
    /// </summary>
    public enum TasarimTip
    {
        CariEkstre = 1,
        StokEtiket
    }
}
