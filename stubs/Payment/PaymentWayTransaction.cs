// Stand-in for the billing plug-in (com.valravo.CyteTec.Payment.PaymentWayTransaction): the answer of a purchase.
namespace com.valravo.CyteTec.Payment
{
	public class PaymentWayTransaction
	{
		public PaymentWayTransaction(bool success, string id, string url, PaymentWaySkuItem skuOriginal, PaymentWaySkuItem skuBought)
		{
			Success = success;
			Id = id;
			Url = url;
			SkuOriginal = skuOriginal;
			SkuBought = skuBought;
		}

		// True only when the purchase was paid.
		public bool Success { get; private set; }

		public string Id { get; private set; }

		// Page where a web gateway finishes the purchase; empty when there is none.
		public string Url { get; private set; }

		// The product asked for.
		public PaymentWaySkuItem SkuOriginal { get; private set; }

		// The product paid for; null when nothing was paid.
		public PaymentWaySkuItem SkuBought { get; private set; }
	}
}
