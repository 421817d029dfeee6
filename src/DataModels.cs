using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// IData data.
/// </summary>
public interface IDataModel
{
    /// <summary>
    /// Serializes to json.
    /// </summary>
    /// <returns>The to json.</returns>
    /// <param name="syncToServer">If set to <c>true</c> sync to server.</param>
    MTJSONObject SerializeToJson(bool syncToServer);

    /// <summary>
    /// Deserializes from json.
    /// </summary>
    /// <param name="json">Json.</param>
    /// <param name="syncFromServer">If set to <c>true</c> sync from server.</param>
    void DeserializeFromJson(MTJSONObject json, bool syncFromServer);

    /// <summary>
    /// Reset this instance.
    /// </summary>
    void Reset();
}

/// <summary>
/// Config that fills itself.
/// </summary>
public interface IConfig
{
    /// <summary>
    /// Fill this instance.
    /// </summary>
    void Fill();
}

/// <summary>
/// Resource loader.
/// </summary>
public interface IResource
{
    /// <summary>
    /// Gets the root path.
    /// </summary>
    /// <returns>The root path.</returns>
    string GetRootPath();

    /// <summary>
    /// Load the specified path.
    /// </summary>
    /// <param name="path">Path.</param>
    T Load<T>(string path) where T : Object;
}
