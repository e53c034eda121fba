// Stand-in for Unity IAP's receipt-validation Obfuscator: the AppleTangle and GooglePlayTangle data is deliberately
// kept scrambled in this project, so DeObfuscate decodes nothing and refuses.
using System;

namespace UnityEngine.Purchasing.Security
{
	public static class Obfuscator
	{
		public static byte[] DeObfuscate(byte[] data, int[] order, int key)
		{
			throw new NotSupportedException("Receipt-validation data is not decoded here: the tangle data stays scrambled and no store validates receipts in this build.");
		}
	}
}
