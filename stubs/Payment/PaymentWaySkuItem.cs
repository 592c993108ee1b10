// Stand-in for the billing plug-in (com.valravo.CyteTec.Payment.PaymentWaySkuItem): one product of the store.
namespace com.valravo.CyteTec.Payment
{
	public class PaymentWaySkuItem
	{
		public PaymentWaySkuItem(string id, float amount, float price, string currency, string currencySymbol, bool sale)
		{
			Id = id;
			Amount = amount;
			Price = price;
			Currency = currency;
			CurrencySymbol = currencySymbol;
			Sale = sale;
		}

		public string Id { get; private set; }

		// Coins the product gives.
		public float Amount { get; private set; }

		public float Price { get; private set; }

		// ISO code, e.g. "EUR".
		public string Currency { get; private set; }

		public string CurrencySymbol { get; private set; }

		public bool Sale { get; private set; }
	}
}
