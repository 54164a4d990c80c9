using GeneXus.Application;
using System;

namespace GeneXus.Programs
{
	/// <summary>
	/// One item of the tax office's list of electronic issuers. FromXml fills each property from
	/// the item's element of the same name (RUC, DENOMINACION, FECHA_INICIO, MAIL) and skips the
	/// list's other elements.
	/// </summary>
	public class SdteFacRUCEmisorMailList_RucEmisoresMailItem
	{
		public SdteFacRUCEmisorMailList_RucEmisoresMailItem( IGxContext context )
		{
		}

		public string gxTpr_Ruc { get; set; } = "";
		public string gxTpr_Denominacion { get; set; } = "";
		public DateTime gxTpr_Fecha_inicio { get; set; } = DateTime.MinValue;
		public string gxTpr_Mail { get; set; } = "";
	}

}
