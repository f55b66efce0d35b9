/*
 * An operator account with personal and address data, Ativo, Administrador and
 * AdministradorEspecial flags, and Senha, ConfirmaSenha and Salt strings. DataNascimento is
 * nullable, but the cadastro and update dates are not.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Operador 
    {
        public virtual long Id { get; set; }
        public virtual string Nome { get; set; }
        public virtual string CPF { get; set; }
        public virtual string Email { get; set; }
        public virtual string Telefone { get; set; }
        public virtual string Endereco { get; set; }
        public virtual bool Ativo { get; set; }
        public virtual DateTime? DataNascimento { get; set; }
        public virtual DateTime DataCadastro { get; set; }
        public virtual DateTime DataAtualizacao { get; set; }
        public virtual bool Administrador { get; set; }
        /// <summary>
        /// Administrador and AdministradorEspecial are independent booleans, and nothing here ties
        /// one to the other.
        /// </summary>
        public virtual bool AdministradorEspecial { get; set; }
        public virtual string Senha { get; set; }
        /// <summary>
        /// ConfirmaSenha is a separate string, and nothing in this class compares it with Senha.
        /// </summary>
        public virtual string ConfirmaSenha { get; set; }

        public virtual string Salt { get; set; }
        public virtual string Cidade { get; set; }
        public virtual string Bairro { get; set; }
        public virtual string Estado { get; set; }
        public virtual string Cep { get; set; }
    }
}
