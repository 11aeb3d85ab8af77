/*
 * Adds to IMaterialStrategy: material names, textures through ProvideUv, two tween directions, a
 * boolean stream for fakes, and disposal.
 */
using System;
using Core.TourBuilder;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseMaterialStrategy : IMaterialStrategy, IDisposable
    {
        bool IsTexturesProvided { get; }
        string[] GetMaterialNames();
        void ProvideUv(Texture2D[] textures);
        void Tween01();
        void Tween10();
        IObservable<bool> ChangeFakes { get; }
    }
}
