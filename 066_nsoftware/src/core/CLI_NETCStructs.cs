/*
 * Declares sequentially laid out value types and two kernel32 imports for exchanging data with
 * native code through raw pointers. Certificate data nests: a ChainContext reaches SimpleChain
 * records through a pointer to pointers, and each SimpleChain reaches ChainElement records the
 * same way. Each element points to a CertContext, whose Info points to a CertInfo built from
 * DataBlob, BitBlob, AlgorithmIdentifier and FileTime values. BufferDescriptor points to
 * SecurityBuffer entries, and ChannelCredentials points to CertContext pointers. Every pointer
 * field is declared unsafe, so code touching them must be compiled and run in an unsafe context.
 */
using nsoftware.core;
using nsoftware.core.j2cs;
using System;

namespace nsoftware.core
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// Sequential layout keeps Size before Data in memory; Data is an IntPtr, so its width follows
  /// the process (4 bytes in 32-bit, 8 in 64-bit) and the struct size changes with it.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct DataBlob
  {
    internal int Size;
    internal IntPtr Data;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct AlgorithmIdentifier {
    /// <summary>
    /// ObjectId is a raw byte pointer, not a managed string, and no length is stored beside it.
    /// </summary>
    internal unsafe byte* ObjectId;
    internal DataBlob Parameters;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ChainPolicyStatus {
    internal int Size;
    internal uint Error;
    internal uint ChainIndex;
    internal uint ElementIndex;
    internal unsafe void* ExtraStatus;
  }

  /// <summary>
  /// Unlike its neighbours, these fields are managed byte arrays, so they hold references to
  /// managed memory rather than native pointers.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct RsaKeyParts {
    internal uint PublicExponent;
    internal byte[] Modulus;
    internal byte[] Prime1;
    internal byte[] Prime2;
    internal byte[] Exponent1;
    internal byte[] Exponent2;
    internal byte[] Coefficient;
    internal byte[] PrivateExponent;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct UsageMatch {
    internal uint Type;
    internal EnhancedKeyUsage Usage;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct CertExtension {
    private unsafe byte* objectId;
    private bool critical;
    private DataBlob value;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct StreamSizes {
    internal int Header;
    internal int Trailer;
    internal int MaximumMessage;
    internal int Buffers;
    internal int BlockSize;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ContextBuffer {
    internal int Size;
    internal int Type;
    internal unsafe void* Data;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ChainContext {
    internal int Size;
    internal TrustStatus TrustStatus;
    internal int ChainCount;
    /// <summary>
    /// Each entry behind Chains is itself a SimpleChain pointer, so reaching chain i takes two
    /// dereferences: Chains[i], then the struct it points to; ChainCount is the count field stored
    /// next to it.
    /// </summary>
    internal unsafe SimpleChain** Chains;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ChainElement {
    internal int Size;
    internal unsafe CertContext* Certificate;
    internal TrustStatus TrustStatus;
    internal unsafe void* RevocationInfo;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct PublicKeyInfo {
    internal AlgorithmIdentifier Algorithm;
    internal BitBlob PublicKey;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct CertContext {
    internal int EncodingType;
    internal unsafe byte* Encoded;
    internal uint EncodedLength;
    /// <summary>
    /// Encoded is paired with EncodedLength for the raw bytes, while Info leads to the parsed
    /// CertInfo.
    /// </summary>
    internal unsafe CertInfo* Info;
    internal unsafe void* Store;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct BitBlob {
    internal int Size;
    internal unsafe byte* Data;
    internal int UnusedBits;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct EnhancedKeyUsage {
    internal uint Count;
    internal unsafe void** Identifiers;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct CertInfo {
    internal uint Version;
    internal DataBlob SerialNumber;
    internal AlgorithmIdentifier SignatureAlgorithm;
    internal DataBlob Issuer;
    internal FileTime NotBefore;
    internal FileTime NotAfter;
    internal DataBlob Subject;
    internal PublicKeyInfo SubjectPublicKeyInfo;
    internal BitBlob IssuerUniqueId;
    internal BitBlob SubjectUniqueId;
    internal uint ExtensionCount;
    internal unsafe CertExtension* Extensions;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ChannelCredentials {
    internal uint Version;
    internal uint CredentialCount;
    /// <summary>
    /// Like Chains, this is a pointer to pointers, paired with the CredentialCount field above it.
    /// </summary>
    internal unsafe CertContext** Credentials;
    internal unsafe void* RootStore;
    internal uint MapperCount;
    internal unsafe void** Mappers;
    internal uint SupportedAlgorithmCount;
    internal unsafe uint* SupportedAlgorithms;
    internal int EnabledProtocols;
    internal int MinimumCipherStrength;
    internal int MaximumCipherStrength;
    internal uint SessionLifespan;
    internal uint Flags;
    internal uint CredentialFormat;
  }

  internal class NativeMethods
  {
/// <summary>
/// Copies length bytes from source to destination; both are raw pointers, so managed buffers must
/// stay pinned (for example with fixed) for the whole call.
/// </summary>
[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
internal static extern unsafe int RtlMoveMemory(byte* destination, byte* source, int length);

/// <summary>
/// Returns the calling thread's last error code as kept by kernel32.
/// </summary>
[DllImport("kernel32.dll", EntryPoint = "GetLastError")]
internal static extern int GetLastError();
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct BufferDescriptor {
    internal uint Version;
    internal uint Count;
    /// <summary>
    /// Unlike Chains, Buffers points directly to SecurityBuffer values, so Buffers[i] reaches an
    /// entry with a single dereference.
    /// </summary>
    internal unsafe SecurityBuffer* Buffers;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct SecurityBuffer {
    internal int Size;
    internal uint Type;
    internal unsafe byte* Data;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct SimpleChain {
    internal int Size;
    internal TrustStatus TrustStatus;
    internal int ElementCount;
    internal unsafe ChainElement** Elements;
    internal unsafe void* TrustListInfo;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct TrustStatus {
    internal int ErrorStatus;
    internal int InfoStatus;
  }

  /// <summary>
  /// The fixed 512-byte size reserves space beyond the declared fields. Default packing keeps the
  /// pointer fields naturally aligned, matching the native offsets on both 32-bit and 64-bit.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 512)]
  internal struct KeyProviderInfo {
    internal unsafe char* ContainerName;
    internal unsafe char* ProviderName;
    internal uint ProviderType;
    internal uint Flags;
    internal uint ParamCount;
    internal unsafe void* Params;
    internal uint KeySpec;
  }

  /// <summary>
  /// Default packing puts 2 padding bytes after each ushort so the next uint is 4-aligned: Protocol
  /// 0, Cipher 4, CipherStrength 8, Hash 12, HashStrength 16, Exchange 20, ExchangeStrength 24,
  /// total 28 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct ConnectionInfo {
    internal uint Protocol;
    internal ushort Cipher;
    internal uint CipherStrength;
    internal ushort Hash;
    internal uint HashStrength;
    internal ushort Exchange;
    internal uint ExchangeStrength;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct SslPolicyParameters {
    internal int Size;
    internal uint AuthType;
    internal uint Checks;
    /// <summary>
    /// C# char is a 2-byte UTF-16 unit, so ServerName points to UTF-16 text.
    /// </summary>
    internal unsafe char* ServerName;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct ChainParameters {
    internal int Size;
    internal UsageMatch RequestedUsage;
  }

  /// <summary>
  /// The two 32-bit halves are laid out low then high, 8 bytes with 4-byte alignment.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct FileTime {
    private uint low;
    private uint high;
  }
} // End of NAMESPACE nsoftware.core
