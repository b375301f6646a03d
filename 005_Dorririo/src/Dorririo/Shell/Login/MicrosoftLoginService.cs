/*
 * Wraps a sign-in provider and a user service to sign the user in, fetch their user record and
 * sign out. Outside functional test mode, GetUser signs in before asking the service for the
 * current user. In test mode, GetUser returns a catalog test user and SignOut does nothing.
 */
using Cards.Documents;
using Cards.Graph;
using Cards.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Calteto.Repository;

namespace DorriRio.Shell.Login;

public class MicrosoftLoginService
{
    IUserService _userService;
    ISignInService _authProvider;


    public MicrosoftLoginService(ISignInService provider, IUserService userService)
    {
        _userService = userService;
        _authProvider = provider;
    }

    public async Task<AuthenticationResult> SignIn()
    {
        return await _authProvider.SignIn();
    }

    public async Task<user?> GetUser()
    {
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestCatalog.User();
        await SignIn();
        return await _userService.Me();
    }


    public async Task SignOut()
    {
        if (FunctionalTestMode.IsEnabled)
            return;
        await _authProvider.SignOut();
    }
}
