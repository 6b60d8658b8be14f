/*
 * Holds one mapping row that links a window of PROFINET process-data bytes to a block of Modbus
 * registers or coils, and is stored under snake_case JSON names. Changing Func, DType, MbCount or
 * PnioLen runs NormalizeConstraints. That method first forces MbCount to a legal value for the
 * function code and data type, then recomputes PnioLen from it, so PnioLen is always derived and
 * never free. Changing Func also pins DType to uint16 for bit codes and raises the Is...Enabled
 * notices that the editing view binds to.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class MappingEntry : ObservableObject
{
    private int _pnioOffset;
    private int _pnioLen;
    private string _dir = "in";
    private int _slaveIndex;
    private int _mbAddr;
    private int _mbCount;
    private int _func;
    private string _dType = "uint16";
    private double _scale = 1.0;
    private bool _isSelected;

    [JsonPropertyName("pnio_offset")]
    public int PnioOffset
    {
        get => _pnioOffset;
        set => SetProperty(ref _pnioOffset, value);
    }

    /// <summary>
    /// Requested PROFINET payload length in bytes.
    /// For bit mappings this is in bytes, not bits.
    /// </summary>
    [JsonPropertyName("pnio_len")]
    public int PnioLen
    {
        get => _pnioLen;
        set
        {
            // SetProperty returns false when the value is unchanged, so normalization and its
            // extra notices run only on a real change.
            if (!SetProperty(ref _pnioLen, value))
                return;

            // Whatever was written is replaced by the length derived from MbCount. For example,
            // setting 10 with Func 3 and MbCount 2 leaves PnioLen at 4.
            NormalizeConstraints();
        }
    }

    [JsonPropertyName("dir")]
    public string Dir
    {
        get => _dir;
        set => SetProperty(ref _dir, value);
    }

    [JsonPropertyName("slave_index")]
    public int SlaveIndex
    {
        get => _slaveIndex;
        set => SetProperty(ref _slaveIndex, value);
    }

    [JsonPropertyName("mb_addr")]
    public int MbAddr
    {
        get => _mbAddr;
        set => SetProperty(ref _mbAddr, value);
    }

    [JsonPropertyName("mb_count")]
    public int MbCount
    {
        get => _mbCount;
        set
        {
            if (!SetProperty(ref _mbCount, value))
                return;

            NormalizeConstraints();
        }
    }

    [JsonPropertyName("func")]
    public int Func
    {
        get => _func;
        set
        {
            if (!SetProperty(ref _func, value))
                return;

            // Bit codes move single bits, so the type is pinned to uint16. The field is written
            // and notified directly so that DType's own setter is not re-entered before
            // normalizing.
            if (IsBitFunctionCode(value) && _dType != "uint16")
            {
                _dType = "uint16";
                RaisePropertyChanged(nameof(DType));
            }

            NormalizeConstraints();
            RaisePropertyChanged(nameof(IsDataTypeEnabled));
            RaisePropertyChanged(nameof(IsMbCountEnabled));
            RaisePropertyChanged(nameof(IsPnioLenEnabled));
            RaisePropertyChanged(nameof(IsScaleEnabled));
        }
    }

    [JsonPropertyName("dtype")]
    public string DType
    {
        get => _dType;
        set
        {
            // Under a bit function code any requested type becomes uint16, so the type always
            // agrees with the Func rule whichever property is set first.
            var normalized = IsBitFunctionCode(_func) ? "uint16" : value;
            if (!SetProperty(ref _dType, normalized))
                return;

            NormalizeConstraints();
            RaisePropertyChanged(nameof(IsPnioLenEnabled));
        }
    }

    [JsonPropertyName("scale")]
    public double Scale
    {
        get => _scale;
        set => SetProperty(ref _scale, value);
    }

    [JsonIgnore]
    public bool IsDataTypeEnabled => !IsBitFunctionCode(_func);

    [JsonIgnore]
    public bool IsMbCountEnabled => !IsSingleWriteFunctionCode(_func);

    /// <summary>
    /// Always false, because PnioLen is computed by NormalizeConstraints rather than entered.
    /// </summary>
    [JsonIgnore]
    public bool IsPnioLenEnabled => false;

    [JsonIgnore]
    public bool IsScaleEnabled => !IsBitFunctionCode(_func);

    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Modbus codes 1, 2, 5 and 15 act on coils or discrete inputs, which are single bits rather
    /// than 16-bit registers.
    /// </summary>
    private static bool IsBitFunctionCode(int func)
    {
        return func is 1 or 2 or 5 or 15;
    }

    private static bool IsSingleWriteFunctionCode(int func)
    {
        // Codes 5 and 6 write exactly one coil or register, so the count is fixed at 1.
        return func is 5 or 6;
    }

    private static bool Uses32BitDType(string dtype)
    {
        return dtype == "uint32" || dtype == "int32" || dtype == "float";
    }

    private int ExpectedPayloadLength(int mbCount)
    {
        // For bit codes, bits are packed eight per byte and rounded up, so 10 coils give 2 bytes.
        // A single coil takes 1 byte, and registers take 2 bytes each, so 3 registers give 6.
        // Unknown codes give 0.
        return _func switch
        {
            1 or 2 or 15 => (mbCount + 7) / 8,
            5 => 1,
            3 or 4 or 6 or 16 => mbCount * 2,
            _ => 0,
        };
    }

    private void NormalizeConstraints()
    {
        // Zero or negative counts become 1 before the code-specific rules apply.
        var normalizedMbCount = _mbCount <= 0 ? 1 : _mbCount;
        if (IsSingleWriteFunctionCode(_func))
        {
            normalizedMbCount = 1;
        }
        else if (!IsBitFunctionCode(_func) && Uses32BitDType(_dType))
        {
            // A 32-bit type spans two registers, so the count is raised to at least 2 and rounded
            // up to even: 1 becomes 2 and 3 becomes 4.
            if (normalizedMbCount < 2)
                normalizedMbCount = 2;
            if ((normalizedMbCount & 1) != 0)
                normalizedMbCount += 1;
        }

        // The field is written directly and notified by hand so that the MbCount setter does not
        // recurse back into this method.
        if (_mbCount != normalizedMbCount)
        {
            _mbCount = normalizedMbCount;
            RaisePropertyChanged(nameof(MbCount));
        }

        var expectedPayloadBytes = ExpectedPayloadLength(_mbCount);
        // An unknown function code expects 0 bytes, so PnioLen falls back to 1.
        var normalizedPnioLen = expectedPayloadBytes > 0 ? expectedPayloadBytes : 1;
        if (_pnioLen != normalizedPnioLen)
        {
            _pnioLen = normalizedPnioLen;
            RaisePropertyChanged(nameof(PnioLen));
        }
    }
}
