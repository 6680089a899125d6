/*
 * Error string constants; NoInternet's value is its own fully qualified name.
 */
using System;


namespace SolsaRel.AssetBundles
{
	public static class AssetBundleAdaptorError
	{
		public const String NoInternet = "SolsaRel.AssetBundles.AssetBundleAdaptorError.NoInternet";
	}
}
