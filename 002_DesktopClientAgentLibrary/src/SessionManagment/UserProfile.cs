/*
 * Per-user project search preferences: the search text, the match mode and the property searched,
 * each raising a change notification through SetValue.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Agent.Library.SessionManagment;

public class UserProfile : NotifyPropertyModel
{
	private string _projectSearch;

	public string ProjectSearch
	{
		get { return _projectSearch; }
		set { SetValue(ref _projectSearch, value); }
	}

    private SearchMode _searchMode;

    public SearchMode SearchMode
    {
        get { return _searchMode; }
        set { SetValue(ref _searchMode, value); }
    }

    private SearchProperty _searchProperty;

    public SearchProperty SearchProperty
    {
        get { return _searchProperty; }
        set { SetValue(ref _searchProperty, value); }
    }
}
