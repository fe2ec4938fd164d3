/*
 * Reads a result's ID through its Info object and falls back to Guid.Empty when either Info or the
 * ID is null.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
	public static class ResultExtensions
	{
		public static Guid? GetResultId(this IResult m) => m.Info?.ResultID;
		public static Guid GetResultOrEmptyId (this IResult m) => m.GetResultId() ?? Guid.Empty;
	}
}
