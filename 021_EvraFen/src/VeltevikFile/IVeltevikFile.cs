/*
 * A file at a path that reports whether it exists and loads its content as a list of TType
 * objects. TType needs a public parameterless constructor.
 */
using EvraFen.Services;
using System.Collections.Generic;

namespace EvraFen.VeltevikFile
{
	public interface IVeltevikFile : IUpdateHashProvider
	{
		string FilePath { get; }

		bool Exists { get; }

		bool CreateEmptyDataSetIfFileNotExists { get; }

		List<TType> LoadFromFile<TType>() where TType : new();
	}
}
