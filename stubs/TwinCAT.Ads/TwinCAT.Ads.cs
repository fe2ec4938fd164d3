// Stand-in for the TwinCAT.Ads package (the Beckhoff ADS client library), which is not served here.
// It holds only the members that CALREFEN.Driver.Beckhoff's buslinks (BeckhoffBuslinkBase,
// BeckhoffEtherCATLink, BeckhoffProfibusLink) call. There is no AMS router on this machine: a client
// records the address it is given but never becomes connected, reads and writes fail, and a symbol
// loader finds no symbols, so the buslinks report themselves as not initialized.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TwinCAT.Ads.TypeSystem;
using TwinCAT.TypeSystem;

namespace TwinCAT
{
	/// <summary>Raised when no ADS router answers.</summary>
	public class AdsRouterMissingException : InvalidOperationException
	{
		public AdsRouterMissingException() : base("No ADS router is available on this machine.")
		{
		}
	}
}

namespace TwinCAT.Ads
{
	/// <summary>State of an ADS device.</summary>
	public enum AdsState : short
	{
		Invalid = 0,
		Idle = 1,
		Reset = 2,
		Init = 3,
		Start = 4,
		Run = 5,
		Stop = 6,
	}

	/// <summary>Well-known AMS ports.</summary>
	public enum AmsPort
	{
		SystemService = 10000,
	}

	/// <summary>ADS state and device state of a device.</summary>
	public struct StateInfo
	{
		public AdsState AdsState { get; set; }

		public short DeviceState { get; set; }
	}

	/// <summary>A six-byte AMS net id, written "a.b.c.d.e.f".</summary>
	public class AmsNetId
	{
		private readonly byte[] _bytes;

		public AmsNetId(byte[] bytes)
		{
			if (bytes == null || bytes.Length != 6)
				throw new ArgumentException("An AMS net id has six bytes.", nameof(bytes));
			_bytes = (byte[])bytes.Clone();
		}

		public static bool TryParse(string value, out AmsNetId netId)
		{
			netId = null;
			var parts = (value ?? string.Empty).Split('.');
			if (parts.Length != 6)
				return false;
			var bytes = new byte[6];
			for (var i = 0; i < 6; i++)
			{
				if (!byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
					return false;
			}
			netId = new AmsNetId(bytes);
			return true;
		}

		public byte[] ToBytes() => (byte[])_bytes.Clone();

		public override string ToString() => string.Join(".", _bytes);
	}

	/// <summary>An AMS net id and port.</summary>
	public class AmsAddress
	{
		public AmsAddress(AmsNetId netId, int port)
		{
			NetId = netId;
			Port = port;
		}

		public AmsAddress(byte[] netId, int port) : this(new AmsNetId(netId), port)
		{
		}

		public AmsNetId NetId { get; }

		public int Port { get; }
	}

	/// <summary>ADS client. Without an AMS router it never connects.</summary>
	public class TcAdsClient : IDisposable
	{
		public AmsAddress Address { get; private set; }

		public bool IsConnected => false;

		public void Connect(AmsAddress address) => Address = address;

		public void Connect(AmsNetId netId, AmsPort port) => Address = new AmsAddress(netId, (int)port);

		public void Disconnect() => Address = null;

		public StateInfo ReadState() => throw new AdsRouterMissingException();

		public void WriteControl(StateInfo state) => throw new AdsRouterMissingException();

		public int CreateVariableHandle(string instancePath) => throw new AdsRouterMissingException();

		public void DeleteVariableHandle(int handle) => throw new AdsRouterMissingException();

		public object ReadAny(int handle, Type type, int[] args) => throw new AdsRouterMissingException();

		public object ReadAny(uint indexGroup, uint indexOffset, Type type, int[] args) => throw new AdsRouterMissingException();

		public void WriteAny(int handle, object value) => throw new AdsRouterMissingException();

		public void WriteAny(uint indexGroup, uint indexOffset, object value) => throw new AdsRouterMissingException();

		public void Dispose() => Disconnect();
	}
}

namespace TwinCAT.TypeSystem
{
	/// <summary>A symbol of the target's symbol table.</summary>
	public interface ISymbol
	{
		string InstancePath { get; }

		int ByteSize { get; }
	}

	/// <summary>Loads the symbols of a target.</summary>
	public interface ISymbolLoader
	{
		IEnumerable<ISymbol> Symbols { get; }
	}
}

namespace TwinCAT.Ads.TypeSystem
{
	/// <summary>How symbols are arranged when loaded.</summary>
	public enum SymbolsLoadMode
	{
		Flat = 0,
		VirtualTree = 1,
	}

	/// <summary>Settings for a symbol loader.</summary>
	public class SymbolLoaderSettings
	{
		public static SymbolLoaderSettings Default => new SymbolLoaderSettings();

		public SymbolsLoadMode SymbolsLoadMode { get; set; }
	}

	/// <summary>Creates symbol loaders; a client that is not connected has no symbols.</summary>
	public static class SymbolLoaderFactory
	{
		public static ISymbolLoader Create(TcAdsClient client, SymbolLoaderSettings settings) => new EmptySymbolLoader();

		private sealed class EmptySymbolLoader : ISymbolLoader
		{
			public IEnumerable<ISymbol> Symbols => Enumerable.Empty<ISymbol>();
		}
	}
}
