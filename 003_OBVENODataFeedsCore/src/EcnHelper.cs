/*
 * Converts between EcnId values and their text form in both directions. Writing gives the enum
 * name, or null for NONE. Reading treats blank text or NONE as NONE, folds several venue names
 * into NASDAQ and throws on anything else, so a value that is read and written back can come out
 * under another name.
 */
namespace OBVENO.DataFeedsCore
{
	using System;

	using Utils.Common;

	public static class EcnHelper
	{
		public static string ToEcn(this EcnId ecn) => ecn == EcnId.NONE ? null : ecn.ToString();

		public static EcnId ToEcn(this string ecn)
		{
			// Blank or null input gives NONE rather than an error; every other name goes to the
			// switch below, which compares exact text.
			if (string.IsNullOrWhiteSpace(ecn) || ecn.CompareInvariant(nameof(EcnId.NONE)))
				return EcnId.NONE;

			switch (ecn)
			{
				case nameof(EcnId.AMEX):
					return EcnId.AMEX;
				// These venue codes all map to NASDAQ, so "LAVA" reads as NASDAQ and writes back
				// as "NASDAQ".
				case nameof(EcnId.NASDAQ):
				case nameof(EcnId.BXBT):
				case nameof(EcnId.CHIC):
				case nameof(EcnId.CSTX):
				case nameof(EcnId.DMAH):
				case nameof(EcnId.LACT):
				case nameof(EcnId.LATS):
				case nameof(EcnId.LAVA):
				case nameof(EcnId.PRMT):
				case nameof(EcnId.PULS):
					return EcnId.NASDAQ;
				case nameof(EcnId.NSE):
					return EcnId.NSE;
				case nameof(EcnId.ARCX):
					return EcnId.ARCX;
				case nameof(EcnId.MI):
					return EcnId.MI;
				case nameof(EcnId.CME):
					return EcnId.CME;
				case nameof(EcnId.NYSE):
					return EcnId.NYSE;
				case nameof(EcnId.ARCA):
					return EcnId.ARCA;
				case nameof(EcnId.ADFN):
					return EcnId.ADFN;
				case nameof(EcnId.ISE):
					return EcnId.ISE;
				case nameof(EcnId.OTC):
					return EcnId.OTC;
				case nameof(EcnId.CBOE):
					return EcnId.CBOE;
				case nameof(EcnId.BATS):
					return EcnId.BATS;
				case nameof(EcnId.BATX):
					return EcnId.BATX;
				case nameof(EcnId.BATY):
					return EcnId.BATY;
				case nameof(EcnId.CHX):
					return EcnId.CHX;
				case nameof(EcnId.PHX):
					return EcnId.PHX;
				case nameof(EcnId.PHL):
					return EcnId.PHL;
				case nameof(EcnId.BOS):
					return EcnId.BOS;
				case nameof(EcnId.EDGA):
					return EcnId.EDGA;
				case nameof(EcnId.EDGD):
					return EcnId.EDGD;
				case nameof(EcnId.EDGE):
					return EcnId.EDGE;
				case nameof(EcnId.EDGX):
					return EcnId.EDGX;
				case nameof(EcnId.NTRF):
					return EcnId.NTRF;
				case nameof(EcnId.IEX):
					return EcnId.IEX;
				default:
					// Unlisted text throws, and the exception carries the rejected value.
					throw new ArgumentOutOfRangeException(nameof(ecn), ecn, nameof(EcnId));
			}
		}
	}
}
