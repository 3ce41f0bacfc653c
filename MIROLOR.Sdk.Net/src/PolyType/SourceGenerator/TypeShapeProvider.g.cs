namespace PolyType.SourceGenerator
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PolyType.SourceGenerator.PolyTypeGenerator", "1.4.1+d5aa19cbd1")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    internal sealed class TypeShapeProvider_MIROLOR_Sdk_Net : global::PolyType.SourceGenModel.SourceGenTypeShapeProvider
    {
        private TypeShapeProvider_MIROLOR_Sdk_Net() { }
        private T? __Init_Singleton<T>(ref T? field, T value)
            where T : class
        {
            T? current = global::System.Threading.Interlocked.CompareExchange(ref field, value, null);
            if (current is null)
            {
                current = value;
            }

            return current;
        }

        public global::PolyType.ITypeShape<byte[]> Array_Byte => __Array_Byte ?? __Init_Singleton(ref __Array_Byte, __Create_Array_Byte());

        private global::PolyType.ITypeShape<byte[]> __Create_Array_Byte()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenEnumerableTypeShape<byte[], byte>()
            {
                ElementTypeFactory = () => Byte,
                ConstructionStrategy = global::PolyType.Abstractions.CollectionConstructionStrategy.Parameterized,
                ParameterizedConstructor = static (global::System.ReadOnlySpan<byte> values, in global::PolyType.Abstractions.CollectionConstructionOptions<byte> options) => values.ToArray(),
                SupportedComparer = global::PolyType.Abstractions.CollectionComparerOptions.None,
                GetEnumerable = static obj => obj,
                Rank = 1,
            };

            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[]> Array_RxTransceiver => __Array_RxTransceiver ?? __Init_Singleton(ref __Array_RxTransceiver, __Create_Array_RxTransceiver());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[]> __Create_Array_RxTransceiver()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenEnumerableTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[], global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>()
            {
                ElementTypeFactory = () => RxTransceiver,
                ConstructionStrategy = global::PolyType.Abstractions.CollectionConstructionStrategy.Parameterized,
                ParameterizedConstructor = static (global::System.ReadOnlySpan<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver> values, in global::PolyType.Abstractions.CollectionConstructionOptions<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver> options) => values.ToArray(),
                SupportedComparer = global::PolyType.Abstractions.CollectionComparerOptions.None,
                GetEnumerable = static obj => obj,
                Rank = 1,
            };

            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto> AudioRxDto => __AudioRxDto ?? __Init_Singleton(ref __AudioRxDto, __Create_AudioRxDto());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto> __Create_AudioRxDto()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>()
            {
                PropertiesFactory = __CreateProperties_AudioRxDto,
                ConstructorFactory = __CreateConstructor_AudioRxDto,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_AudioRxDto()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, string>()
                {
                    Position = 0,
                    Name = "Callsign",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                    PropertyType = String,
                    Getter = static (ref obj) => obj.Callsign,
                    Setter = static (ref obj, value) => obj.Callsign = value,
                    AttributeFactory = __AttributeFactory_AudioRxDto_Callsign,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetProperty("Callsign", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, uint>()
                {
                    Position = 1,
                    Name = "SequenceCounter",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.SequenceCounter,
                    Setter = static (ref obj, value) => obj.SequenceCounter = value,
                    AttributeFactory = __AttributeFactory_AudioRxDto_SequenceCounter,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetProperty("SequenceCounter", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, byte[]>()
                {
                    Position = 2,
                    Name = "Audio",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                    PropertyType = Array_Byte,
                    Getter = static (ref obj) => obj.Audio,
                    Setter = static (ref obj, value) => obj.Audio = value,
                    AttributeFactory = __AttributeFactory_AudioRxDto_Audio,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetProperty("Audio", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(byte[]), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, bool>()
                {
                    Position = 3,
                    Name = "LastPacket",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                    PropertyType = Boolean,
                    Getter = static (ref obj) => obj.LastPacket,
                    Setter = static (ref obj, value) => obj.LastPacket = value,
                    AttributeFactory = __AttributeFactory_AudioRxDto_LastPacket,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetProperty("LastPacket", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[]>()
                {
                    Position = 4,
                    Name = "Transceivers",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                    PropertyType = Array_RxTransceiver,
                    Getter = static (ref obj) => obj.Transceivers,
                    Setter = static (ref obj, value) => obj.Transceivers = value,
                    AttributeFactory = __AttributeFactory_AudioRxDto_Transceivers,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetProperty("Transceivers", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[]), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioRxDto_Callsign()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioRxDto_SequenceCounter()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(1),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioRxDto_Audio()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(2),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioRxDto_LastPacket()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(3),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioRxDto_Transceivers()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(4),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_AudioRxDto()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto, global::PolyType.SourceGenModel.EmptyArgumentState>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>)AudioRxDto,
                DefaultConstructor = static () => new global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto(),
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers> AudioTxOnTransceivers => __AudioTxOnTransceivers ?? __Init_Singleton(ref __AudioTxOnTransceivers, __Create_AudioTxOnTransceivers());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers> __Create_AudioTxOnTransceivers()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>()
            {
                PropertiesFactory = __CreateProperties_AudioTxOnTransceivers,
                ConstructorFactory = __CreateConstructor_AudioTxOnTransceivers,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_AudioTxOnTransceivers()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, string>()
                {
                    Position = 0,
                    Name = "Callsign",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                    PropertyType = String,
                    Getter = static (ref obj) => obj.Callsign,
                    Setter = static (ref obj, value) => obj.Callsign = value,
                    AttributeFactory = __AttributeFactory_AudioTxOnTransceivers_Callsign,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetProperty("Callsign", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, int>()
                {
                    Position = 1,
                    Name = "SequenceCounter",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                    PropertyType = Int32,
                    Getter = static (ref obj) => obj.SequenceCounter,
                    Setter = static (ref obj, value) => obj.SequenceCounter = value,
                    AttributeFactory = __AttributeFactory_AudioTxOnTransceivers_SequenceCounter,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetProperty("SequenceCounter", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, byte[]>()
                {
                    Position = 2,
                    Name = "Audio",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                    PropertyType = Array_Byte,
                    Getter = static (ref obj) => obj.Audio,
                    Setter = static (ref obj, value) => obj.Audio = value,
                    AttributeFactory = __AttributeFactory_AudioTxOnTransceivers_Audio,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetProperty("Audio", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(byte[]), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, bool>()
                {
                    Position = 3,
                    Name = "LastPacket",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                    PropertyType = Boolean,
                    Getter = static (ref obj) => obj.LastPacket,
                    Setter = static (ref obj, value) => obj.LastPacket = value,
                    AttributeFactory = __AttributeFactory_AudioTxOnTransceivers_LastPacket,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetProperty("LastPacket", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>>()
                {
                    Position = 4,
                    Name = "Transceivers",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                    PropertyType = List_TxTransceiver,
                    Getter = static (ref obj) => obj.Transceivers,
                    Setter = static (ref obj, value) => obj.Transceivers = value,
                    AttributeFactory = __AttributeFactory_AudioTxOnTransceivers_Transceivers,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetProperty("Transceivers", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioTxOnTransceivers_Callsign()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioTxOnTransceivers_SequenceCounter()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(1),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioTxOnTransceivers_Audio()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(2),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioTxOnTransceivers_LastPacket()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(3),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_AudioTxOnTransceivers_Transceivers()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(4),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_AudioTxOnTransceivers()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers, global::PolyType.SourceGenModel.EmptyArgumentState>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>)AudioTxOnTransceivers,
                DefaultConstructor = static () => new global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers(),
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        public global::PolyType.ITypeShape<bool> Boolean => __Boolean ?? __Init_Singleton(ref __Boolean, __Create_Boolean());

        private global::PolyType.ITypeShape<bool> __Create_Boolean()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<bool>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<byte> Byte => __Byte ?? __Init_Singleton(ref __Byte, __Create_Byte());

        private global::PolyType.ITypeShape<byte> __Create_Byte()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<byte>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode> CryptoDtoMode => __CryptoDtoMode ?? __Init_Singleton(ref __CryptoDtoMode, __Create_CryptoDtoMode());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode> __Create_CryptoDtoMode()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenEnumTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode, int>()
            {
                UnderlyingTypeFactory = () => Int32,
                Members = __CreateMemberDictionary_CryptoDtoMode(),
            };

            shape.Provider = this;
            return shape;
        }

        private static global::System.Collections.Generic.IReadOnlyDictionary<string, int> __CreateMemberDictionary_CryptoDtoMode()
        {
            return new global::System.Collections.Generic.Dictionary<string, int>()
            {
                ["ChaCha20Poly1305"] = 2,
                ["Last"] = 3,
                ["None"] = 1,
                ["Undefined"] = 0,
            };
        }

        public global::PolyType.ITypeShape<double> Double => __Double ?? __Init_Singleton(ref __Double, __Create_Double());

        private global::PolyType.ITypeShape<double> __Create_Double()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<double>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header> Header => __Header ?? __Init_Singleton(ref __Header, __Create_Header());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header> __Create_Header()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>()
            {
                PropertiesFactory = __CreateProperties_Header,
                ConstructorFactory = __CreateConstructor_Header,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_Header()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header, string>()
                {
                    Position = 0,
                    Name = "ChannelTag",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>)Header,
                    PropertyType = String,
                    Getter = static (ref obj) => obj.ChannelTag,
                    Setter = static (ref obj, value) => obj.ChannelTag = value,
                    AttributeFactory = __AttributeFactory_Header_ChannelTag,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header).GetProperty("ChannelTag", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header, ulong>()
                {
                    Position = 1,
                    Name = "Sequence",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>)Header,
                    PropertyType = UInt64,
                    Getter = static (ref obj) => obj.Sequence,
                    Setter = static (ref obj, value) => obj.Sequence = value,
                    AttributeFactory = __AttributeFactory_Header_Sequence,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header).GetProperty("Sequence", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(ulong), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header, global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode>()
                {
                    Position = 2,
                    Name = "Mode",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>)Header,
                    PropertyType = CryptoDtoMode,
                    Getter = static (ref obj) => obj.Mode,
                    Setter = static (ref obj, value) => obj.Mode = value,
                    AttributeFactory = __AttributeFactory_Header_Mode,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header).GetProperty("Mode", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Header_ChannelTag()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Header_Sequence()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(1),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Header_Mode()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(2),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_Header()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header, global::PolyType.SourceGenModel.EmptyArgumentState>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>)Header,
                DefaultConstructor = static () => new global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header(),
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat> Heartbeat => __Heartbeat ?? __Init_Singleton(ref __Heartbeat, __Create_Heartbeat());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat> __Create_Heartbeat()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat>()
            {
                PropertiesFactory = __CreateProperties_Heartbeat,
                ConstructorFactory = __CreateConstructor_Heartbeat,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_Heartbeat()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat, string>()
                {
                    Position = 0,
                    Name = "Callsign",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat>)Heartbeat,
                    PropertyType = String,
                    Getter = static (ref obj) => obj.Callsign,
                    Setter = static (ref obj, value) => obj.Callsign = value,
                    AttributeFactory = __AttributeFactory_Heartbeat_Callsign,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat).GetProperty("Callsign", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Heartbeat_Callsign()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_Heartbeat()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat, global::PolyType.SourceGenModel.SmallArgumentState<string>>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat>)Heartbeat,
                ParametersFactory = __CreateConstructorParameters_Heartbeat,
                ArgumentStateConstructor = () => new global::PolyType.SourceGenModel.SmallArgumentState<string>(null!, 1, 1ul),
                ParameterizedConstructor = static (ref args) =>
                {
                    return new global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat()
                    {
                        Callsign = args.Arguments,
                    };
                }

                ,
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        private global::PolyType.Abstractions.IParameterShape[] __CreateConstructorParameters_Heartbeat()
        {
            return new global::PolyType.Abstractions.IParameterShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenParameterShape<global::PolyType.SourceGenModel.SmallArgumentState<string>, string>()
                {
                    Position = 0,
                    Name = "Callsign",
                    ParameterType = String,
                    Kind = global::PolyType.Abstractions.ParameterKind.MemberInitializer,
                    IsRequired = true,
                    IsNonNullable = true,
                    IsPublic = true,
                    DefaultValue = null,
                    Getter = static (ref args) => args.Arguments,
                    Setter = static (ref args, value) =>
                    {
                        args.Arguments = value;
                        args.MarkArgumentSet(0);
                    }

                    ,
                    AttributeFactory = __CreateConstructorParameterAttributes_Heartbeat_0,
                    ReflectionInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat).GetProperty("Callsign", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Type.EmptyTypes, null),
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __CreateConstructorParameterAttributes_Heartbeat_0()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        public global::PolyType.ITypeShape<int> Int32 => __Int32 ?? __Init_Singleton(ref __Int32, __Create_Int32());

        private global::PolyType.ITypeShape<int> __Create_Int32()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<int>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>> List_TxTransceiver => __List_TxTransceiver ?? __Init_Singleton(ref __List_TxTransceiver, __Create_List_TxTransceiver());

        private global::PolyType.ITypeShape<global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>> __Create_List_TxTransceiver()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenEnumerableTypeShape<global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>, global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>()
            {
                ElementTypeFactory = () => TxTransceiver,
                ConstructionStrategy = global::PolyType.Abstractions.CollectionConstructionStrategy.Mutable,
                DefaultConstructor = static (in global::PolyType.Abstractions.CollectionConstructionOptions<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver> options) => new global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>(options.Capacity.GetValueOrDefault()),
                SupportedComparer = global::PolyType.Abstractions.CollectionComparerOptions.None,
                GetEnumerable = static obj => obj,
                Appender = static (ref obj, value) =>
                {
                    obj.Add(value);
                    return true;
                }

                ,
                Rank = 1,
            };

            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver> RxTransceiver => __RxTransceiver ?? __Init_Singleton(ref __RxTransceiver, __Create_RxTransceiver());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver> __Create_RxTransceiver()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>()
            {
                PropertiesFactory = __CreateProperties_RxTransceiver,
                ConstructorFactory = __CreateConstructor_RxTransceiver,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_RxTransceiver()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver, uint>()
                {
                    Position = 0,
                    Name = "Id",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>)RxTransceiver,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.Id,
                    Setter = static (ref obj, value) => obj.Id = value,
                    AttributeFactory = __AttributeFactory_RxTransceiver_Id,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver, uint>()
                {
                    Position = 1,
                    Name = "Frequency",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>)RxTransceiver,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.Frequency,
                    Setter = static (ref obj, value) => obj.Frequency = value,
                    AttributeFactory = __AttributeFactory_RxTransceiver_Frequency,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver).GetProperty("Frequency", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver, double>()
                {
                    Position = 2,
                    Name = "DistanceRatio",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>)RxTransceiver,
                    PropertyType = Double,
                    Getter = static (ref obj) => obj.DistanceRatio,
                    Setter = static (ref obj, value) => obj.DistanceRatio = value,
                    AttributeFactory = __AttributeFactory_RxTransceiver_DistanceRatio,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver).GetProperty("DistanceRatio", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_RxTransceiver_Id()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_RxTransceiver_Frequency()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(1),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_RxTransceiver_DistanceRatio()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(2),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_RxTransceiver()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver, global::PolyType.SourceGenModel.EmptyArgumentState>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>)RxTransceiver,
                DefaultConstructor = static () => new global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver(),
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        public global::PolyType.ITypeShape<string> String => __String ?? __Init_Singleton(ref __String, __Create_String());

        private global::PolyType.ITypeShape<string> __Create_String()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<string>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver> Transceiver => __Transceiver ?? __Init_Singleton(ref __Transceiver, __Create_Transceiver());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver> __Create_Transceiver()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>()
            {
                PropertiesFactory = __CreateProperties_Transceiver,
                ConstructorFactory = __CreateConstructor_Transceiver,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_Transceiver()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, uint>()
                {
                    Position = 0,
                    Name = "Id",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.Id,
                    Setter = static (ref obj, value) => obj.Id = value,
                    AttributeFactory = __AttributeFactory_Transceiver_Id,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, uint>()
                {
                    Position = 1,
                    Name = "Frequency",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.Frequency,
                    Setter = static (ref obj, value) => obj.Frequency = value,
                    AttributeFactory = __AttributeFactory_Transceiver_Frequency,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("Frequency", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, double>()
                {
                    Position = 2,
                    Name = "LatDeg",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = Double,
                    Getter = static (ref obj) => obj.LatDeg,
                    Setter = static (ref obj, value) => obj.LatDeg = value,
                    AttributeFactory = __AttributeFactory_Transceiver_LatDeg,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("LatDeg", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, double>()
                {
                    Position = 3,
                    Name = "LonDeg",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = Double,
                    Getter = static (ref obj) => obj.LonDeg,
                    Setter = static (ref obj, value) => obj.LonDeg = value,
                    AttributeFactory = __AttributeFactory_Transceiver_LonDeg,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("LonDeg", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, double>()
                {
                    Position = 4,
                    Name = "HeightMslM",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = Double,
                    Getter = static (ref obj) => obj.HeightMslM,
                    Setter = static (ref obj, value) => obj.HeightMslM = value,
                    AttributeFactory = __AttributeFactory_Transceiver_HeightMslM,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("HeightMslM", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, double>()
                {
                    Position = 5,
                    Name = "HeightAglM",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = Double,
                    Getter = static (ref obj) => obj.HeightAglM,
                    Setter = static (ref obj, value) => obj.HeightAglM = value,
                    AttributeFactory = __AttributeFactory_Transceiver_HeightAglM,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("HeightAglM", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, bool>()
                {
                    Position = 6,
                    Name = "Rco",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                    PropertyType = Boolean,
                    Getter = static (ref obj) => obj.Rco,
                    Setter = static (ref obj, value) => obj.Rco = value,
                    AttributeFactory = __AttributeFactory_Transceiver_Rco,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetProperty("Rco", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_Id()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("ID"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_Frequency()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(1),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("Frequency"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_LatDeg()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(2),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("LatDeg"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_LonDeg()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(3),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("LonDeg"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_HeightMslM()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(4),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("HeightMslM"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_HeightAglM()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(5),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("HeightAglM"),
                    IsInherited = false,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_Transceiver_Rco()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(6),
                    IsInherited = false,
                },
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::System.Text.Json.Serialization.JsonPropertyNameAttribute("Rco"),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_Transceiver()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver, global::PolyType.SourceGenModel.EmptyArgumentState>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>)Transceiver,
                DefaultConstructor = static () => new global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver(),
                MethodBaseFactory = static () => typeof(global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Type.EmptyTypes, null),
                IsPublic = true,
            };
        }

        public global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver> TxTransceiver => __TxTransceiver ?? __Init_Singleton(ref __TxTransceiver, __Create_TxTransceiver());

        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver> __Create_TxTransceiver()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>()
            {
                PropertiesFactory = __CreateProperties_TxTransceiver,
                ConstructorFactory = __CreateConstructor_TxTransceiver,
            };

            shape.Provider = this;
            return shape;
        }

        private global::PolyType.Abstractions.IPropertyShape[] __CreateProperties_TxTransceiver()
        {
            return new global::PolyType.Abstractions.IPropertyShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenPropertyShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver, uint>()
                {
                    Position = 0,
                    Name = "Id",
                    DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>)TxTransceiver,
                    PropertyType = UInt32,
                    Getter = static (ref obj) => obj.Id,
                    Setter = static (ref obj, value) => obj.Id = value,
                    AttributeFactory = __AttributeFactory_TxTransceiver_Id,
                    MemberInfoFactory = static () => typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(uint), global::System.Type.EmptyTypes, null),
                    IsGetterPublic = true,
                    IsSetterPublic = true,
                    IsGetterNonNullable = true,
                    IsSetterNonNullable = true,
                },
            };
        }

        private static global::PolyType.SourceGenModel.SourceGenAttributeInfo[] __AttributeFactory_TxTransceiver_Id()
        {
            return new global::PolyType.SourceGenModel.SourceGenAttributeInfo[]
            {
                new global::PolyType.SourceGenModel.SourceGenAttributeInfo()
                {
                    Attribute = (global::System.Attribute)new global::Nerdbank.MessagePack.KeyAttribute(0),
                    IsInherited = false,
                },
            };
        }

        private global::PolyType.Abstractions.IConstructorShape __CreateConstructor_TxTransceiver()
        {
            return new global::PolyType.SourceGenModel.SourceGenConstructorShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver, global::PolyType.SourceGenModel.SmallArgumentState<uint>>()
            {
                DeclaringType = (global::PolyType.Abstractions.IObjectTypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>)TxTransceiver,
                ParametersFactory = __CreateConstructorParameters_TxTransceiver,
                ArgumentStateConstructor = () => new global::PolyType.SourceGenModel.SmallArgumentState<uint>(0u, 1, 1ul),
                ParameterizedConstructor = static (ref args) => new global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver(args.Arguments),
                MethodBaseFactory = __ConstructorInfo_TxTransceiver,
                IsPublic = true,
            };
        }

        private global::PolyType.Abstractions.IParameterShape[] __CreateConstructorParameters_TxTransceiver()
        {
            return new global::PolyType.Abstractions.IParameterShape[]
            {
                new global::PolyType.SourceGenModel.SourceGenParameterShape<global::PolyType.SourceGenModel.SmallArgumentState<uint>, uint>()
                {
                    Position = 0,
                    Name = "Id",
                    ParameterType = UInt32,
                    Kind = global::PolyType.Abstractions.ParameterKind.MethodParameter,
                    IsRequired = true,
                    IsNonNullable = true,
                    IsPublic = true,
                    Getter = static (ref args) => args.Arguments,
                    Setter = static (ref args, value) =>
                    {
                        args.Arguments = value;
                        args.MarkArgumentSet(0);
                    }

                    ,
                    ReflectionInfoFactory = static () => __ConstructorInfo_TxTransceiver()?.GetParameters()[0],
                },
            };
        }

        private static global::System.Reflection.MethodBase? __ConstructorInfo_TxTransceiver()
        {
            return typeof(global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new global::System.Type[] { typeof(uint), }, null);
        }

        public global::PolyType.ITypeShape<uint> UInt32 => __UInt32 ?? __Init_Singleton(ref __UInt32, __Create_UInt32());

        private global::PolyType.ITypeShape<uint> __Create_UInt32()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<uint>();
            shape.Provider = this;
            return shape;
        }

        public global::PolyType.ITypeShape<ulong> UInt64 => __UInt64 ?? __Init_Singleton(ref __UInt64, __Create_UInt64());

        private global::PolyType.ITypeShape<ulong> __Create_UInt64()
        {
            var shape = new global::PolyType.SourceGenModel.SourceGenObjectTypeShape<ulong>();
            shape.Provider = this;
            return shape;
        }

        public static global::PolyType.SourceGenerator.TypeShapeProvider_MIROLOR_Sdk_Net Default { get; } = new();
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>? __TxTransceiver;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver>? __RxTransceiver;
        private global::PolyType.ITypeShape<string>? __String;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Domain.Radio.Transceiver>? __Transceiver;
        private global::PolyType.ITypeShape<bool>? __Boolean;
        private global::PolyType.ITypeShape<uint>? __UInt32;
        private global::PolyType.ITypeShape<ulong>? __UInt64;
        private global::PolyType.ITypeShape<byte[]>? __Array_Byte;
        private global::PolyType.ITypeShape<byte>? __Byte;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Crypto.CryptoDtoMode>? __CryptoDtoMode;
        private global::PolyType.ITypeShape<double>? __Double;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Networking.Protocol.Header>? __Header;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.Heartbeat>? __Heartbeat;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioRxDto>? __AudioRxDto;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.RxTransceiver[]>? __Array_RxTransceiver;
        private global::PolyType.ITypeShape<int>? __Int32;
        private global::PolyType.ITypeShape<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.AudioTxOnTransceivers>? __AudioTxOnTransceivers;
        private global::PolyType.ITypeShape<global::System.Collections.Generic.List<global::MIROLOR.Sdk.Net.Core.Voice.Protocol.TxTransceiver>>? __List_TxTransceiver;
    }
}
