/*
 * Contract for a form shown with a context, a Limit and page id, returning a FormResult.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal interface ICustomForm
	{	
		FormResult Show(SecureLicenseContext context, Limit limit, String pageId);		
	}
}
