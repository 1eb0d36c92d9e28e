namespace Windows.Win32
{
	[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
	internal static class UI_Shell_IFileSaveDialog_Extensions
	{
		/// <inheritdoc cref="IFileSaveDialog.SetFileTypes(uint, COMDLG_FILTERSPEC*)"/>
		internal static unsafe void SetFileTypes(this Windows.Win32.UI.Shell.IFileSaveDialog @this, global::System.ReadOnlySpan<Windows.Win32.UI.Shell.Common.COMDLG_FILTERSPEC> rgFilterSpec)
		{
			fixed (Windows.Win32.UI.Shell.Common.COMDLG_FILTERSPEC* pRgFilterSpec = &rgFilterSpec.GetPinnableReference())
			{
				@this.SetFileTypes((uint)rgFilterSpec.Length, pRgFilterSpec);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.GetOptions(UI.Shell.FILEOPENDIALOGOPTIONS*)"/>
		internal static unsafe void GetOptions(this Windows.Win32.UI.Shell.IFileSaveDialog @this, out Windows.Win32.UI.Shell.FILEOPENDIALOGOPTIONS pfos)
		{
			fixed (Windows.Win32.UI.Shell.FILEOPENDIALOGOPTIONS* pPfos = &pfos)
			{
				@this.GetOptions(pPfos);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetFileName(PCWSTR)"/>
		internal static unsafe void SetFileName(this Windows.Win32.UI.Shell.IFileSaveDialog @this, string pszName)
		{
			fixed (char* pPszName = pszName)
			{
				@this.SetFileName((Windows.Win32.Foundation.PCWSTR)pPszName);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.GetFileName(PWSTR*)"/>
		internal static unsafe void GetFileName(this Windows.Win32.UI.Shell.IFileSaveDialog @this, out Windows.Win32.Foundation.PWSTR pszName)
		{
			fixed (Windows.Win32.Foundation.PWSTR* pPszName = &pszName)
			{
				@this.GetFileName(pPszName);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetTitle(PCWSTR)"/>
		internal static unsafe void SetTitle(this Windows.Win32.UI.Shell.IFileSaveDialog @this, string pszTitle)
		{
			fixed (char* pPszTitle = pszTitle)
			{
				@this.SetTitle((Windows.Win32.Foundation.PCWSTR)pPszTitle);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetOkButtonLabel(PCWSTR)"/>
		internal static unsafe void SetOkButtonLabel(this Windows.Win32.UI.Shell.IFileSaveDialog @this, string pszText)
		{
			fixed (char* pPszText = pszText)
			{
				@this.SetOkButtonLabel((Windows.Win32.Foundation.PCWSTR)pPszText);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetFileNameLabel(PCWSTR)"/>
		internal static unsafe void SetFileNameLabel(this Windows.Win32.UI.Shell.IFileSaveDialog @this, string pszLabel)
		{
			fixed (char* pPszLabel = pszLabel)
			{
				@this.SetFileNameLabel((Windows.Win32.Foundation.PCWSTR)pPszLabel);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetDefaultExtension(PCWSTR)"/>
		internal static unsafe void SetDefaultExtension(this Windows.Win32.UI.Shell.IFileSaveDialog @this, string pszDefaultExtension)
		{
			fixed (char* pPszDefaultExtension = pszDefaultExtension)
			{
				@this.SetDefaultExtension((Windows.Win32.Foundation.PCWSTR)pPszDefaultExtension);
			}
		}

		/// <inheritdoc cref="IFileSaveDialog.SetClientGuid(Guid*)"/>
		internal static unsafe void SetClientGuid(this Windows.Win32.UI.Shell.IFileSaveDialog @this, in global::System.Guid guid)
		{
			fixed (global::System.Guid* pGuid = &guid)
			{
				@this.SetClientGuid(pGuid);
			}
		}

	}
	[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.275+02bc0c298e.RR")]
	internal static class UI_Shell_PropertiesSystem_IPropertyDescriptionList_Extensions
	{
		/// <inheritdoc cref="IPropertyDescriptionList.GetAt(uint, Guid*, out object)"/>
		internal static unsafe void GetAt(this Windows.Win32.UI.Shell.PropertiesSystem.IPropertyDescriptionList @this, uint iElem, in global::System.Guid riid, out object ppv)
		{
			fixed (global::System.Guid* pRiid = &riid)
			{
				@this.GetAt(iElem, pRiid, out ppv);
			}
		}

	}
	

}
