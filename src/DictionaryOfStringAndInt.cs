/*
 * Closes the generic SerializableDictionary over string keys and int values as a non-generic
 * [Serializable] type.
 */
using System;
using UnityEngine;

[Serializable]
public class DictionaryOfStringAndInt : SerializableDictionary<string, int>
{}
