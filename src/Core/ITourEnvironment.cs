/*
 * Makes a named GameObject on request and returns it.
 */
using UnityEngine;

namespace Core
{
    public interface ITourEnvironment
    {
        GameObject CreateGameObject(string name);
    }
}
