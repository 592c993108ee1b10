// Stand-in for the billing plug-in (com.valravo.CyteTec.Payment.CurrencySymbols): the currency symbol to show.
namespace com.valravo.CyteTec.Payment
{
	public static class CurrencySymbols
	{
		// No font limits which symbols can be drawn here, so every symbol is shown as given.
		public static string GetSupportedCurrencySymbol(string currencySymbol)
		{
			return currencySymbol ?? string.Empty;
		}
	}
}
