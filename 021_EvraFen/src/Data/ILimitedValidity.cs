/*
 * Validity period made of a start date and an end date that may be null.
 */
using System;

namespace EvraFen.Data
{
	public interface ILimitedValidity
	{
		DateTime ValidFrom { get; }

		DateTime? ValidTo { get; }
	}
}
