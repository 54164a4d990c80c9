CREATE TABLE [ArchivoRUTEmisorMail] (
	[EmpresaId] decimal(18,0) NOT NULL,
	[ArchivoRUTEmisorMailId] decimal(12,0) NOT NULL,
	[ArchivoRUTEmisorArchivo] image NULL,
	[ArchivoRUTEmisorOk] smallint NOT NULL,
	PRIMARY KEY ([EmpresaId], [ArchivoRUTEmisorMailId])
);
CREATE TABLE [eFacRUTEmisorMailList] (
	[eFacRUTEmisorDocNro] char(12) NOT NULL PRIMARY KEY,
	[eFacRUTEmisorDenominacion] varchar(200) NOT NULL,
	[eFacRUTEmisorFchIni] datetime NOT NULL,
	[eFacRUTEmisorMail] varchar(200) NOT NULL
);
