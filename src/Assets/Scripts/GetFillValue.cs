/*
 * Declares a parameterless callback type that supplies a float fill value.
 */
using UnityEngine;

public delegate float GetFillValue();
