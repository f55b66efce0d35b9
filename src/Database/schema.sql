-- PostgreSQL schema for the NHibernate mappings in src/Mapper (written by NHibernate's SchemaExport
-- for the PostgreSQL dialect; photos are bytea). Text columns are citext, so that comparisons ignore
-- case as under SQL Server's default collation (see NpgsqlCitextDriver).

create extension if not exists citext;

create table Cartao (
        Id  bigserial,
       Codigo citext,
       NumeroCartao citext,
       PessoaId int8,
       VisitanteId int8,
       primary key (Id)
    );

create table CartaoPessoaVisitanteEquipamento (
        Id  bigserial,
       PessoaId int8,
       VisitanteId int8,
       EquipamentoId int8,
       CartaoId int8 not null,
       primary key (Id)
    );

create table Cliente (
        Id  bigserial,
       Nome citext not null,
       Endereco citext,
       DataCriacao timestamp not null,
       DataAtualizacao timestamp,
       Cidade citext,
       Estado citext,
       Bairro citext,
       Cep citext,
       Documento citext,
       Email citext,
       Telefone citext,
       Ativo boolean not null,
       primary key (Id)
    );

create table Empresa (
        Id  bigserial,
       Nome citext not null,
       Ativo boolean not null,
       Observacoes citext,
       CNPJ citext,
       Telefone citext,
       Email citext,
       DataCadastro timestamp not null,
       DataAtualizacao timestamp,
       primary key (Id)
    );

create table Entrega (
        Id  bigserial,
       Codigo citext not null,
       Descricao citext,
       Empresa citext not null,
       Responsavel citext not null,
       ConfirmadoPor citext,
       MoradorRecebeu boolean,
       DataEntrega timestamp,
       DataAtualizacao timestamp,
       DataCadastro timestamp not null,
       PessoaId int8 not null,
       primary key (Id)
    );

create table Equipamento (
        Id  bigserial,
       Descricao citext not null,
       Facial citext,
       IP citext not null,
       Porta citext not null,
       Usuario citext not null,
       Senha citext not null,
       Ativo boolean not null,
       primary key (Id)
    );

create table PessoaEquipamento (
        Id  bigserial,
       PessoaId int8,
       VisitanteId int8,
       EquipamentoId int8,
       primary key (Id)
    );

create table Licenca (
        Id  bigserial,
       Chave citext not null unique,
       DataValidade timestamp not null,
       ClienteId int8 not null,
       IdMaquina citext,
       UltimaValidacaoOnline timestamp,
       Ativa boolean not null,
       primary key (Id)
    );

create table Operador (
        Id  bigserial,
       Nome citext not null,
       Ativo boolean not null,
       Telefone citext,
       Email citext,
       CPF citext not null,
       DataAtualizacao timestamp,
       DataCadastro timestamp not null,
       Endereco citext not null,
       Administrador boolean not null,
       AdministradorEspecial boolean,
       Senha citext not null,
       ConfirmaSenha citext not null,
       Salt citext,
       DataNascimento timestamp,
       Cidade citext,
       Bairro citext,
       Estado citext,
       Cep citext,
       primary key (Id)
    );

create table Pessoa (
        Id  bigserial,
       Nome citext,
       RG citext,
       CPF citext,
       Email citext,
       Telefone citext,
       Observacoes citext,
       Ativo boolean,
       Bloco citext,
       Numero citext,
       Andar citext,
       InicioLiberacao timestamp,
       FimLiberacao timestamp,
       DataCadastro timestamp,
       DataAtualizacao timestamp,
       Foto bytea,
       NumeroTag citext,
       EmpresaId int8,
       primary key (Id)
    );

create table Reserva (
        Id  bigserial,
       Area citext not null,
       Observacao citext,
       DataReserva timestamp not null,
       DataCriacao timestamp not null,
       DataAtualizacao timestamp,
       Quantidade citext,
       Ativo boolean not null,
       Pago boolean not null,
       PessoaId int8,
       VisitanteId int8,
       primary key (Id)
    );

create table SMTP (
        Id  bigserial,
       Host citext not null,
       Port int4 not null,
       UserName citext not null,
       Password citext not null,
       primary key (Id)
    );

create table Toogle (
        Id  bigserial,
       OperadorId int8,
       ClienteId int8,
       DataCriacao timestamp,
       DataAtualizacao timestamp,
       Reservas boolean,
       Veiculos boolean,
       Entregas boolean,
       Empresas boolean,
       primary key (Id)
    );

create table Veiculo (
        Id  bigserial,
       Marca citext,
       Modelo citext,
       Cor citext,
       Placa citext,
       DataCadastro timestamp,
       DataAtualizacao timestamp,
       PessoaId int8,
       VisitanteId int8,
       CartaoId int8,
       primary key (Id)
    );

create table Visitante (
        Id  bigserial,
       Nome citext not null,
       RG citext,
       CPF citext,
       Telefone citext,
       Email citext,
       Observacoes citext,
       Ativo boolean not null,
       DataCadastro timestamp not null,
       DataAtualizacao timestamp,
       InicioLiberacao timestamp,
       FimLiberacao timestamp,
       Foto bytea,
       NumeroTag citext,
       EmpresaId int8,
       ResponsavelId int8,
       primary key (Id)
    );

-- Persons, visitors and vehicles go to the terminals as users under their own Id, so visitors and
-- vehicles take ranges of their own, apart from the persons' (truncate ... restart identity keeps
-- these starts).
alter sequence Visitante_Id_seq start with 100000001 restart;
alter sequence Veiculo_Id_seq start with 200000001 restart;

alter table Cartao 
        add constraint FK_CAC8C512 
        foreign key (PessoaId) 
        references Pessoa;

alter table Cartao 
        add constraint FK_9B335203 
        foreign key (VisitanteId) 
        references Visitante;

alter table CartaoPessoaVisitanteEquipamento 
        add constraint FK_1228B5ED 
        foreign key (PessoaId) 
        references Pessoa;

alter table CartaoPessoaVisitanteEquipamento 
        add constraint FK_261D7988 
        foreign key (VisitanteId) 
        references Visitante;

alter table CartaoPessoaVisitanteEquipamento 
        add constraint FK_6044E006 
        foreign key (EquipamentoId) 
        references Equipamento;

alter table CartaoPessoaVisitanteEquipamento 
        add constraint FK_ED09F06F 
        foreign key (CartaoId) 
        references Cartao;

alter table Entrega 
        add constraint FK_A8A3FA4B 
        foreign key (PessoaId) 
        references Pessoa;

alter table PessoaEquipamento 
        add constraint FK_5152242B 
        foreign key (PessoaId) 
        references Pessoa;

alter table PessoaEquipamento 
        add constraint FK_CF82B970 
        foreign key (VisitanteId) 
        references Visitante;

alter table PessoaEquipamento 
        add constraint FK_8D69FDEE 
        foreign key (EquipamentoId) 
        references Equipamento;

alter table Pessoa 
        add constraint FK_35478A42 
        foreign key (EmpresaId) 
        references Empresa;

alter table Reserva 
        add constraint FK_4B256590 
        foreign key (PessoaId) 
        references Pessoa;

alter table Reserva 
        add constraint FK_4A53FDE4 
        foreign key (VisitanteId) 
        references Visitante;

alter table Veiculo 
        add constraint FK_47B2CBFE 
        foreign key (PessoaId) 
        references Pessoa;

alter table Veiculo 
        add constraint FK_C7FE2EFB 
        foreign key (VisitanteId) 
        references Visitante;

alter table Veiculo 
        add constraint FK_FCD48FE6 
        foreign key (CartaoId) 
        references Cartao;

alter table Visitante 
        add constraint FK_F12563E2 
        foreign key (EmpresaId) 
        references Empresa;

alter table Visitante 
        add constraint FK_DCCB20ED 
        foreign key (ResponsavelId) 
        references Pessoa;
