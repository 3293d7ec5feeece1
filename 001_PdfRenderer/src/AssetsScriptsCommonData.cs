// 三个文件引用了这个命名空间，但没有用到其中的内容；空的声明就足以让 using 通过编译
namespace Assets.Scripts.CommonData { }
