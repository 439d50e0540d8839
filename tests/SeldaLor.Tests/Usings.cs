global using DefaultResult = SeldaLor.Services.Core.Common.Result;
