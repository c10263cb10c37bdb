// Stand-in for BoneLib's BoneMenu (BONELAB's in-game mod menu): a page keeps its elements by name; setting an element's Value, as the player would, calls its callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BoneLib.BoneMenu
{
    public class ValueElement<T>
    {
        private readonly Action<T> _callback;
        private T _value;

        public ValueElement(T value, Action<T> callback)
        {
            _value = value;
            _callback = callback;
        }

        public T Value
        {
            get => _value;
            set { _value = value; _callback(value); }
        }
    }

    public class Page
    {
        public static Page Root { get; } = new Page();

        public Dictionary<string, object> Elements { get; } = new Dictionary<string, object>();

        public Page CreatePage(string name, Color color) => Add(name, new Page());

        public ValueElement<bool> CreateBool(string name, Color color, bool value, Action<bool> callback) => Add(name, new ValueElement<bool>(value, callback));

        /// <summary>
        /// Increment, min and max are ignored in this stub, unlike BoneMenu, whose controls step by
        /// the increment within that range.
        /// </summary>
        public ValueElement<float> CreateFloat(string name, Color color, float value, float increment, float min, float max, Action<float> callback) => Add(name, new ValueElement<float>(value, callback));

        public ValueElement<int> CreateInt(string name, Color color, int value, int increment, int min, int max, Action<int> callback) => Add(name, new ValueElement<int>(value, callback));

        private T Add<T>(string name, T element)
        {
            Elements[name] = element;
            return element;
        }
    }
}
