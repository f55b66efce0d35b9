-- PostgreSQL schema for the NHibernate mappings in src/Mapper (written by NHibernate's SchemaExport
-- for the PostgreSQL dialect; photos are bytea).

create table Cartao (
        Id  bigserial,
       Codigo varchar(255),
       NumeroCartao varchar(255),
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
       Nome varchar(255) not null,
       Endereco varchar(255),
       DataCriacao timestamp not null,
       DataAtualizacao timestamp,
       Cidade varchar(255),
       Estado varchar(255),
       Bairro varchar(255),
       Cep varchar(255),
       Documento varchar(255),
       Email varchar(255),
       Telefone varchar(255),
       Ativo boolean not null,
       primary key (Id)
    );

create table Empresa (
        Id  bigserial,
       Nome varchar(255) not null,
       Ativo boolean not null,
       Observacoes varchar(255),
       CNPJ varchar(20),
       Telefone varchar(20),
       Email varchar(100),
       DataCadastro timestamp not null,
       DataAtualizacao timestamp,
       primary key (Id)
    );

create table Entrega (
        Id  bigserial,
       Codigo varchar(255) not null,
       Descricao varchar(255),
       Empresa varchar(255) not null,
       Responsavel varchar(255) not null,
       ConfirmadoPor varchar(255),
       MoradorRecebeu boolean,
       DataEntrega timestamp,
       DataAtualizacao timestamp,
       DataCadastro timestamp not null,
       PessoaId int8 not null,
       primary key (Id)
    );

create table Equipamento (
        Id  bigserial,
       Descricao varchar(255) not null,
       Facial varchar(255),
       IP varchar(255) not null,
       Porta varchar(255) not null,
       Usuario varchar(255) not null,
       Senha varchar(255) not null,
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
       Chave varchar(255) not null unique,
       DataValidade timestamp not null,
       ClienteId int8 not null,
       IdMaquina varchar(255),
       UltimaValidacaoOnline timestamp,
       Ativa boolean not null,
       primary key (Id)
    );

create table Operador (
        Id  bigserial,
       Nome varchar(255) not null,
       Ativo boolean not null,
       Telefone varchar(255),
       Email varchar(255),
       CPF varchar(255) not null,
       DataAtualizacao timestamp,
       DataCadastro timestamp not null,
       Endereco varchar(255) not null,
       Administrador boolean not null,
       AdministradorEspecial boolean,
       Senha varchar(255) not null,
       ConfirmaSenha varchar(255) not null,
       Salt varchar(255),
       DataNascimento timestamp,
       Cidade varchar(255),
       Bairro varchar(255),
       Estado varchar(255),
       Cep varchar(255),
       primary key (Id)
    );

create table Pessoa (
        Id  bigserial,
       Nome varchar(255),
       RG varchar(255),
       CPF varchar(255),
       Email varchar(255),
       Telefone varchar(255),
       Observacoes varchar(255),
       Ativo boolean,
       Bloco varchar(255),
       Numero varchar(255),
       Andar varchar(255),
       InicioLiberacao timestamp,
       FimLiberacao timestamp,
       DataCadastro timestamp,
       DataAtualizacao timestamp,
       Foto bytea,
       NumeroTag varchar(255),
       EmpresaId int8,
       primary key (Id)
    );

create table Reserva (
        Id  bigserial,
       Area varchar(255) not null,
       Observacao varchar(255),
       DataReserva timestamp not null,
       DataCriacao timestamp not null,
       DataAtualizacao timestamp,
       Quantidade varchar(255),
       Ativo boolean not null,
       Pago boolean not null,
       PessoaId int8,
       VisitanteId int8,
       primary key (Id),
      unique (PessoaId, VisitanteId)
    );

create table SMTP (
        Id  bigserial,
       Host varchar(255) not null,
       Port int4 not null,
       UserName varchar(255) not null,
       Password varchar(255) not null,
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
       Marca varchar(255),
       Modelo varchar(255),
       Cor varchar(255),
       Placa varchar(255),
       DataCadastro timestamp,
       DataAtualizacao timestamp,
       PessoaId int8,
       VisitanteId int8,
       CartaoId int8,
       primary key (Id)
    );

create table Visitante (
        Id  bigserial,
       Nome varchar(255) not null,
       RG varchar(255),
       CPF varchar(255),
       Telefone varchar(255),
       Email varchar(255),
       Observacoes varchar(255),
       Ativo boolean not null,
       DataCadastro timestamp not null,
       DataAtualizacao timestamp,
       InicioLiberacao timestamp,
       FimLiberacao timestamp,
       Foto bytea,
       NumeroTag varchar(255),
       EmpresaId int8,
       ResponsavelId int8,
       primary key (Id)
    );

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
