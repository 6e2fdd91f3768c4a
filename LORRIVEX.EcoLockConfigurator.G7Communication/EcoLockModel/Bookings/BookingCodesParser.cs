namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings
{
    /// <summary>
    /// The parsers turn the codes the lock sends into the enums; a code the enum does not define
    /// becomes Unknown.
    /// </summary>
    public static class BookingCodesParser
    {
        public static BookingCode Parse(int value) => Enum.IsDefined(typeof(BookingCode), value) ? (BookingCode)value : BookingCode.Unknown;
    }

    public static class CardTypeParser
    {
        public static CardType Parse(int value) => Enum.IsDefined(typeof(CardType), value) ? (CardType)value : CardType.Unknown;
    }

    public static class BookingCodesErrorParser
    {
        public static BookingCodesError Parse(int value) => Enum.IsDefined(typeof(BookingCodesError), value) ? (BookingCodesError)value : BookingCodesError.Unknown;
    }

    public static class BookingCodesSystemParser
    {
        public static BookingCodesSystem Parse(int value) => Enum.IsDefined(typeof(BookingCodesSystem), value) ? (BookingCodesSystem)value : BookingCodesSystem.Unknown;
    }

    /// <summary>
    /// The hidden log sends its code as text; a member name or a defined number is accepted.
    /// </summary>
    public static class BookingCodesHiddenParser
    {
        public static BookingCodesHidden Parse(string value) => Enum.TryParse(value, true, out BookingCodesHidden type) && Enum.IsDefined(type) ? type : BookingCodesHidden.Unknown;
    }
}
