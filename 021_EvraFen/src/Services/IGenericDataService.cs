/*
 * Loads a data set and returns it as a list of untyped objects.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.Services
{
	public interface IGenericDataService
	{
		List<Object> LoadDataAsObjects();
	}
}
