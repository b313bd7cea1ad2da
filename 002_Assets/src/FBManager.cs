/*
 * Login finishes asynchronously through the callback, which records the permissions listed in the
 * requested scope only when no error is reported and the player ends up logged in.
 */
using System.Collections.Generic;
using UnityEngine;

// Signs the player in and out of Facebook and remembers which permissions the player granted.
public static class FBManager
{
	private static List<string> grantedPermissions = new List<string>();

	public static void Login(string scope)
	{
		FB.Login(scope, delegate(FBResult result)
		{
			if (result.Error != null)
			{
				Debug.LogWarning("Facebook login failed: " + result.Error);
				return;
			}
			if (FB.IsLoggedIn)
			{
				// Each permission in the comma-separated scope is trimmed and recorded once, so
				// repeated logins add no duplicates.
				foreach (string permission in scope.Split(','))
				{
					if (!grantedPermissions.Contains(permission.Trim()))
					{
						grantedPermissions.Add(permission.Trim());
					}
				}
			}
		});
	}

	public static void Logout()
	{
		FB.Logout();
		grantedPermissions.Clear();
	}

	public static bool HasPermission(string permission)
	{
		// Recorded permissions count only while still logged in.
		return FB.IsLoggedIn && grantedPermissions.Contains(permission);
	}
}
