/*
 * Exception whose message names the permission type that could not be granted, read from the
 * generic argument.
 */
using System;
using Xamarin.Essentials;

namespace GalreBex
{
    public class MissingPermissionException<TPermission> : Exception where TPermission : Xamarin.Essentials.Permissions.BasePermission
    {
        public MissingPermissionException() : base("Permission could not be granted for: " + typeof(TPermission).Name)
        {
        }
    }
}
