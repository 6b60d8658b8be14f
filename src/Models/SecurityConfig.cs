/*
 * Holds two security settings, the account the gateway runs as and the interface it binds to, as
 * observable properties read and written under snake_case JSON names.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class SecurityConfig : ObservableObject
{
    private string _runAsUser = string.Empty;
    private string _bindIf = string.Empty;

    [JsonPropertyName("run_as_user")]
    public string RunAsUser
    {
        get => _runAsUser;
        set => SetProperty(ref _runAsUser, value);
    }

    [JsonPropertyName("bind_if")]
    public string BindIf
    {
        get => _bindIf;
        set => SetProperty(ref _bindIf, value);
    }
}
