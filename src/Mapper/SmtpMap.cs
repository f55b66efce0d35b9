/*
 * Maps the single set of mail server settings to the SMTP table, requiring host, port and
 * credentials.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities.Configuracoes;
using System;

namespace BRAVITRA.Mapper
{
    public class SmtpMap : ClassMap<SMTP>
    {
        public SmtpMap()
        {
            Table("SMTP");
            // No generator is given, so the Id strategy is left to FluentNHibernate's default for
            // the Id's type.
            Id(x => x.Id);
            Map(x => x.Host).Not.Nullable();
            Map(x => x.Port).Not.Nullable();
            Map(x => x.UserName).Not.Nullable();
            Map(x => x.Password).Not.Nullable();
        }
    }
}
