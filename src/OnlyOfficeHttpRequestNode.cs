/*
 * JSON shapes for an upload reply and a key submission; the MonoBehaviour has no members.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;
using Vuplex.WebView;

public class OnlyOfficeHttpRequestNode : MonoBehaviour
{
}

#region UploadFileNode
public class UploadResponse
{
    public string filename { get; set; }
    public string documentType { get; set; }
}

#endregion

#region SubmitKeyNode
public class SubmitKeyPayload
{
    /// <summary>
    /// Written under the key "request", giving {"request":{"mnemonic":...}} on the wire.
    /// </summary>
    [JsonPropertyName("request")]
    public SubmitKey submitKey { get; set; }
}

public class SubmitKey
{
    [JsonPropertyName("mnemonic")]
    public string mnemonic { get; set; }
}

#endregion
