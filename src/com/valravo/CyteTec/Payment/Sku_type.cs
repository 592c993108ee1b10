/*
 * Defines a three-member enum for SKU kinds in the payment namespace.
 */
namespace com.valravo.CyteTec.Payment {
    public enum Sku_type { inapp, subs, all }
}
