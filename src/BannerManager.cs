/*
 * Picks one interstitial image file name at random from a fixed list of four.
 */
using System;


public class BannerManager
{
    private static string[] INTERSTITIAL_IMAGES = 
    {
        "bingo_interstitial_1_320x480.png",
        "domino_interstitial_1_320x480.png",
        "ruleta_interstitial_1_320x480.png",
        "trivial_interstitial_1_320x480.png"
    };

	public static string GetRandomInterstitial( int width, int height )
    {
        // Integer Random.Range excludes its upper bound, so the index runs 0 to 3 and each entry
        // is equally likely.
        return INTERSTITIAL_IMAGES[UnityEngine.Random.Range(0, INTERSTITIAL_IMAGES.Length)];
    }
}
