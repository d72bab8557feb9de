/*
 * Defines the callback signature that receives a typed response together with the caller's user
 * data object.
 */
using System;

namespace FenbeTec.HttpRequest
{
    internal delegate void ResponseDelegate<T>(T response, Object userData);
}
